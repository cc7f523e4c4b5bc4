using System;
using System.Diagnostics;
using System.Reflection;

namespace NORRIZO.Design
{
    /// <summary>
    /// Defines the core checks that can be used to enforce Design-By-ContractCode.
    /// </summary>
    /// <remarks>
    /// <para>
    /// Design-by-contract is a programming discipline where a programmer designs the contract for a module first
    /// and writes the code that makes the contract valid.  Preconditions, which include all the assumptions 
    /// should hold on entry into a module, are used to establish that the client module kept its end of the contract.
    /// Postconditions, which include all the conditions that should hold on return from the module, are used to establish 
    /// that the module kept up its end of the contract.  Invariants must hold on entry and exit of any
    /// public method.  The properties of a class should always define the state of the object.  You can also include 
    /// Assert statements within the functions to insure that other functions work as expected.  Additionally, if you a 
    /// function has a return value, you can label the return output with the statements Precondition.Result is one of these.
    /// </para>
    /// <para>
    /// The reason for not using the System.Diagnostics conditional routines is that they only work on build types of Debug.
    /// For Release builds, the conditions are not compiled in to the final product. 
    /// ExceptionError reporting - in any build type, you can have a variety of outcomes when a contract violation occurs
    /// by setting the ExceptionPolicy. Turning off exceptions and turning on asserts are two policies that may work.
    /// </para>
    /// </remarks>
    public class Contract
    {
        /// <summary>
        /// Computed once when the class is first used, from the entry assembly, not from the
        /// assembly that calls Contract.
        /// </summary>
        private static bool ShowAsserts = IsEntryAssemblyDebug ();

        /// <summary>
        /// Assertion that asserts or throws an exception depending on the build flavor and the ExceptionPolicy
        /// Precondition is used to check the guard conditions for a function prior to entry
        /// </summary>
        /// <param name="condition">Condition being tested</param>
        public static void Precondition(bool condition)
        {
            // The exception is built on every call, even when the condition holds.
            AssertOrException(condition, "Precondition violation",  new PreconditionViolationException());
        }

        /// <summary>
        /// Assertion that asserts or throws an exception depending on the build flavor and the ExceptionPolicy
        /// Precondition is used to check the guard conditions for a function prior to entry
        /// </summary>
        /// <param name="condition">Condition being tested</param>
        /// <param name="message">Message to be reported upon failure</param>
        public static void Precondition(bool condition, string message)
        {
            AssertOrException(condition, "Precondition violation", message, new PreconditionViolationException(message));
        }


        /// <summary>
        /// Precondition check.  
        /// </summary>
        /// <param name="condition">Condition being tested</param>
        /// <param name="format">The base format string</param>
        /// <param name="args">The sprintf arguments to be inserted into the format string. </param>
        public static void Precondition(bool condition, string format, params object[] args)
        {
            // The message is formatted even when the condition holds, so a bad format string
            // throws FormatException on passing checks as well.
            string msg = String.Format(format, args);
            AssertOrException(condition, "Precondition violation", msg, new PreconditionViolationException(msg));
        }

        /// <summary>
        /// Assertion that asserts or throws and exception depending on the build flavor and the ExceptionPolicy
        /// Postconditions are tested on the output of a function
        /// </summary>
        /// <param name="condition">Condition being tested</param>
        public static void Postcondition(bool condition)
        {
            AssertOrException(condition, "Postcondition violation", new PostconditionViolationException());
        }

        /// <summary>
        /// Assertion that asserts or throws and exception depending on the build flavor and the ExceptionPolicy
        /// Postconditions are tested on the output of a function
        /// </summary>
        /// <param name="condition">Condition being tested</param>
        /// <param name="message">Message to be reported upon failure</param> 
        public static void Postcondition(bool condition, string message)
        {
            AssertOrException(condition, "Postcondition violation", message, new PostconditionViolationException(message));
        }


        /// <summary>
        /// Assertion that asserts or throws and exception depending on the build flavor and the ExceptionPolicy
        /// Postconditions are tested on the output of a function.
        /// </summary>
        /// <param name="condition">Condition being tested</param>
        /// <param name="format">The base message format string</param>
        /// <param name="args">The sprintf arguments to be inserted into the format string. </param>
        public static void Postcondition(bool condition, string format, params object[] args)
        {
            string msg = String.Format(format, args);
            AssertOrException(condition, "Postcondition violation", msg, new PostconditionViolationException(msg));
        }

        /// <summary>
        /// Assertion that asserts or throws an exception depending on the build flavor and the ExceptionPolicy
        /// Invariants are tested upon entry and exit of a function.  They should always hold true for the operating
        /// duration of the object. 
        /// </summary>
        /// <param name="condition">Condition being tested</param>
        public static void Invariant(bool condition)
        {
            AssertOrException(condition, "Invariant violation", new InvariantViolationException());
        }

        /// <summary>
        /// Assertion that asserts or throws an exception depending on the build flavor and the ExceptionPolicy
        /// Invariants are tested upon entry and exit of a function.  They should always hold true for the operating
        /// duration of the object. 
        /// </summary>
        /// <param name="condition">Condition being tested</param>
        /// <param name="message">Message to be reported upon failure</param>
        public static void Invariant(bool condition, string message)
        {
            AssertOrException(condition, "Invariant violation", message, new InvariantViolationException(message));
        }


        /// <summary>
        /// Assertion that asserts or throws an exception depending on the build flavor and the ExceptionPolicy
        /// Invariants are tested upon entry and exit of a function.  They should always hold true for the operating
        /// duration of the object
        /// </summary>
        /// <param name="condition">Condition being tested</param>
        /// <param name="format">The base format string</param>
        /// <param name="args">The sprintf arguments to be inserted into the format string. </param>
        public static void Invariant(bool condition, string format, params object[] args)
        {
            string msg = String.Format(format, args);
            AssertOrException(condition, "Invariant violation", msg, new InvariantViolationException(msg));
        }


        /// <summary>
        /// Assertion that asserts or throws an exception depending on the build flavor and the ExceptionPolicy
        /// Assert is used to test any conditions that isn't one of the supported contracts. This is useful for statements
        /// of code that are not part of a function or class's entry/exit contracts and imply some internal code state. 
        /// </summary>
        /// <param name="condition">Condition being tested</param>
        /// <param name="message">Message to be reported upon failure</param>
        /// <param name="detailedMessage">Detailed message to be reported upon failure</param>
        public static void Assert(bool condition, string message, string detailedMessage)
        {
            // The exception message joins both texts, as in "bad state:count was 0".
            AssertOrException(condition, message, detailedMessage, new AssertViolationException(message + ":" + detailedMessage));
        }


        /// <summary>
        /// Assertion that asserts or throws an exception depending on the build flavor and the ExceptionPolicy
        /// Assert is used to test any conditions that isn't one of the supported contracts. This is useful for statements
        /// of code that are not part of a function or class's entry/exit contracts and imply some internal code state. 
        /// </summary>
        /// <param name="condition">Condition being tested</param>
        /// <param name="message">Message to be reported upon failure</param>
        public static void Assert(bool condition, string message)
        {
            AssertOrException(condition, message, new AssertViolationException(message));
        }


        /// <summary>
        /// Assertion that asserts or throws an exception depending on the build flavor and the ExceptionPolicy
        /// Assert is used to test any conditions that isn't one of the supported contracts. This is useful for statements
        /// of code that are not part of a function or class's entry/exit contracts and imply some internal code state. 
        /// </summary>
        /// <param name="condition">Condition being tested</param>
        /// <param name="format">The base format string</param>
        /// <param name="args">The sprintf arguments to be inserted into the format string. </param>
        public static void Assert(bool condition, string format, params object[] args)
        {
            string msg = String.Format(format, args);
            AssertOrException(condition, msg, new AssertViolationException(msg));
        }


        /// <summary>
        /// Assertion that asserts or throws an exception depending on the build flavor and the ExceptionPolicy
        /// Assert is used to test any conditions that isn't one of the supported contracts. This is useful for statements
        /// of code that are not part of a function or class's entry/exit contracts and imply some internal code state. 
        /// </summary>
        /// <param name="condition">Condition being tested</param>
        public static void Assert(bool condition)
        {
            AssertOrException(condition, new AssertViolationException());
        }


        /// <summary>
        /// Assert or throw an exception
        /// </summary>
        /// <param name="condition">The condition being tested</param>
        /// <param name="e">Exception being reported</param>
        private static void AssertOrException(bool condition, Exception e)
        {
            // A true condition returns at once and nothing is logged.
            if (!condition)
            {
                if (TraceLog.ShouldTrace(LogEventType.Error))
                {
                    TraceEventCache cache = new TraceEventCache();
                    // Frame 5 of the stack text is meant to skip this helper, the public check,
                    // and the tracing frames so the caller's frame is logged. If the stack has
                    // fewer lines the index throws IndexOutOfRangeException.
                    TraceLog.Write(LogEventType.Error, "Assert failure{0}.", new object[] { cache.Callstack.Split('\n')[5] });
                }

                // In debug entry assemblies the failure asserts and execution continues; only
                // otherwise is e thrown.
                if (ShowAsserts)
                {
                    Trace.Assert(false);
                }
                else
                {
                    throw e;
                }
            }
        }


        /// <summary>
        /// Assert or throw an exception
        /// </summary>
        /// <param name="condition">The condition being tested</param>
        /// <param name="message">Message to be reported upon failure</param>
        /// <param name="e">Exception being reported</param>
        private static void AssertOrException(bool condition, string message, Exception e)
        {
            if (!condition)
            {
                if (TraceLog.ShouldTrace(LogEventType.Error))
                {
                    TraceEventCache cache = new TraceEventCache();
                    // Same stack-frame rule as in the first overload; moving this call to a
                    // different depth changes which frame is logged.
                    TraceLog.Write(LogEventType.Error, "{0}{1}.", new object[] { message, cache.Callstack.Split('\n')[5] });
                }

                if (ShowAsserts)
                {
                    Trace.Assert(false, message);
                }
                else
                {
                    throw e;
                }
            }
        }


        /// <summary>
        /// Assert or throw an exception
        /// </summary>
        /// <param name="condition">The condition being tested</param>
        /// <param name="message">Message to be reported upon failure</param>
        /// <param name="detailedMessage">Detailed message to be reported upon failure</param>
        /// <param name="e">Exception being reported</param>
        private static void AssertOrException(bool condition, string message, string detailedMessage, Exception e)
        {
            if (!condition)
            {
                if (TraceLog.ShouldTrace(LogEventType.Error))
                {
                    TraceEventCache cache = new TraceEventCache();
                    // Same stack-frame rule as in the first overload.
                    TraceLog.Write(LogEventType.Error, "{0}, {1},{2}.", new object[] { message, detailedMessage, cache.Callstack.Split('\n')[5] });
                }

                if (ShowAsserts)
                {
                    Trace.Assert(false, message, detailedMessage);
                }
                else
                {
                    throw e;
                }
            }
        }


        /// <summary>
        /// Determines if the entry assembly is compiled for Debug or Release. 
        /// </summary>
        /// <returns>True for Debug and False for Release</returns>
        private static bool IsEntryAssemblyDebug()
        {
            object[] objAttribs = null;
            // GetEntryAssembly returns null when the code is hosted from unmanaged code, and then
            // Release behaviour is assumed.
            if (Assembly.GetEntryAssembly() != null)
            {
                objAttribs = Assembly.GetEntryAssembly().GetCustomAttributes(typeof(DebuggableAttribute), false);
            }

            // An entry assembly with no DebuggableAttribute counts as Release, so contract
            // failures throw.
            if (objAttribs == null || objAttribs.Length == 0)
            {
                return false;
            }

            foreach (Attribute a in objAttribs)
            {
                if (a is DebuggableAttribute)
                {
                    DebuggableAttribute objDebuggableAttribute = a as DebuggableAttribute;
                    // JIT tracking is used as the marker of a debug build; only the first
                    // DebuggableAttribute is checked.
                    if (objDebuggableAttribute.IsJITTrackingEnabled)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }

            // This is reached only when attributes were found and none was a DebuggableAttribute.
            TraceLog.Write(LogEventType.Warning, "Unabled to determine build type - assuming 'Release'");
            return false;
        }
    }

}
