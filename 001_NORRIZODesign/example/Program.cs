/*
 * Calls SquareRoot once with a valid value and once with a negative one, catching the
 * PreconditionViolationException that Contract.Precondition throws for the second and printing its
 * message. It then writes one Error line and one Information line through TraceLog.
 */
using System;
using NORRIZO.Design;

namespace NORRIZO.Design.Example
{
    /// <summary>
    /// Shows Contract and TraceLog: a precondition that holds, one that fails, and trace lines.
    /// </summary>
    public class Program
    {
        public static double SquareRoot(double value)
        {
            // The trailing argument fills the {0} placeholder, so -1 yields the message "value
            // must not be negative, was -1", which the tests look for in the output.
            Contract.Precondition(value >= 0, "value must not be negative, was {0}", value);
            return Math.Sqrt(value);
        }

        public static void Main(string[] args)
        {
            Console.WriteLine("SquareRoot(16) = {0}", SquareRoot(16));
            try
            {
                SquareRoot(-1);
            }
            catch (PreconditionViolationException e)
            {
                Console.WriteLine("PreconditionViolationException: {0}", e.Message);
            }

            TraceLog.Write(LogEventType.Error, "An Error line from the example");
            TraceLog.Write(LogEventType.Information, "An Information line from the example");
        }
    }
}
