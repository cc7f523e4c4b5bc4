using System;
using System.Diagnostics;


namespace NORRIZO.Design
{    
    /// <summary>
    /// Used to categorize the trace event. 
    /// </summary>
    public enum LogEventType
    {
        /// <summary>
        /// Critical - an error that requires immediate intervention, useful in a production environment
        /// </summary>
        Critical      = 0x1,
        /// <summary>
        /// Error - used to signal an abnormal or unexpected event, useful in a debug or distributed test environment
        /// </summary>
        Error         = 0x2,
        /// <summary>
        /// Warning - used to signal suspicious events or activities that are recoverable, useful in a debug environment
        /// </summary>
        Warning       = 0x4,
        /// <summary>
        /// Information - used to track variables and execution of specific, important code segments, useful in a debug environment
        /// </summary>
        Information   = 0x8,
        /// <summary>
        /// Verbose - used to help in detailed execution path tracing, only useful in the debug environment
        /// </summary>
        Verbose       = 0x10 
    };





    /// <summary>
    /// TraceLog encapsulates all of the tracing mechanisms in the .NET framework to make calling trace logging easy.
    /// </summary>
    public class TraceLog
    {
        /// <summary>
        /// The trace source for this assembly. 
        /// </summary>
        private static LogConfiguration staticLogger = LogConfiguration.GetInstance("Default");

        /// <summary>
        /// Writes any object to a given trace log. 
        /// </summary>
        /// <param name="traceLevel">Log event type</param>
        /// <param name="data">Data to write</param>
        public static void Write(LogEventType traceLevel, object data)
        {
            // The event id is always 0. Whether anything is written depends on the switch level of
            // the "Default" source.
            staticLogger.TracingSource.TraceData(TranslateEventType(traceLevel), 0, data);
        }

        /// <summary>
        /// Writes a formatted string to the given trace log.
        /// </summary>
        /// <param name="traceLevel">Log event type</param>
        /// <param name="format">Format specifier to use</param>
        /// <param name="data">Data to write</param>
        public static void Write(LogEventType traceLevel, string format, params object[] data)
        {
            // The cast to object selects the object overload; without it the call would go back to
            // this overload.
            Write(traceLevel, (object)String.Format(format, data));
        }


        /// <summary>
        /// Conditionally writes an object to the given trace log.
        /// </summary>
        /// <param name="condition">Condition needed to write to a trace log</param>
        /// <param name="traceLevel">Log event type</param>
        /// <param name="data">Data to write</param>
        public static void WriteIf(bool condition, LogEventType traceLevel, object data)
        {
            if (condition)
            {
                staticLogger.TracingSource.TraceData(TranslateEventType(traceLevel), 0, data);
            }
        }

        /// <summary>
        /// Conditionally writes a formatted string to the given trace log.
        /// </summary>
        /// <param name="condition">Condition needed to write to a trace log</param>
        /// <param name="traceLevel">Log event type</param>
        /// <param name="format">Format specifier to use</param>
        /// <param name="data">Data to write</param>
        public static void WriteIf(bool condition, LogEventType traceLevel, string format, params object[] data)
        {
            if (condition)
            {
                Write(traceLevel, (object)String.Format(format, data));
            }
        }

        /// <summary>
        /// Marks the entry of a method; writes nothing.
        /// </summary>
        public static void EnterMethod()
        {
        }

        /// <summary>
        /// Marks the leaving of a method; writes nothing.
        /// </summary>
        public static void ExitMethod()
        {
        }

        /// <summary>
        /// Marks the leaving of a method along with its output values; writes nothing. 
        /// </summary>
        public static void ExitMethod(params object[] outVariables)
        {
        }


        /// <summary>
        /// Determines if a trace should be written
        /// </summary>
        /// <param name="eventType">Event to base traceability upon</param>
        /// <returns>True = Trace should written</returns>
        public static bool ShouldTrace(LogEventType eventType)
        {
            // Lets callers skip costly message building when the level is filtered out.
            return staticLogger.TracingSource.Switch.ShouldTrace(TranslateEventType(eventType));
        }


        /// <summary>
        /// Default exception logging routine
        /// </summary>
        /// <param name="exceptionObj">An exception or string</param>
        public static void OnException(object exceptionObj)
        {
            // Exceptions are logged at Information, so with the default Error level they are not
            // written.
            TraceLog.Write(LogEventType.Information, exceptionObj);
        }


        /// <summary>
        /// Exception logging routine that writes a message and a passed exception.
        /// </summary>
        /// <param name="exceptionObj">An exception or string</param>
        /// <param name="message">Additional information</param>
        public static void OnException(object exceptionObj, string message)
        {
            TraceLog.Write(LogEventType.Information, "{0}, {1}", message, exceptionObj);
        }

        /// <summary>
        /// Exception logging routine that writes a formatted string to the given trace log.
        /// </summary>
        /// <param name="exceptionObj">An exception or string</param>
        /// <param name="format">A sprintf-able format</param>
        /// <param name="args">The variable number of arguments</param>
        public static void OnException(object exceptionObj, string format, params object[] args)
        {
            // exceptionObj is not written here; only the formatted text goes to the log.
            TraceLog.Write(LogEventType.Information, format, args);
        }



        /// <summary>
        /// Translates the EventType defined in this utility to the underlying 
        /// trace listener's language. 
        /// </summary>
        /// <param name="eventType">The trace event type</param>
        /// <returns>The underlying trace listener's version of the event type</returns>
        private static TraceEventType TranslateEventType(LogEventType eventType)
        {
            // Values outside the enum fall through to Critical, so they are always written unless
            // tracing is Off.
            TraceEventType trace = TraceEventType.Critical;

            switch (eventType)
            {
                case LogEventType.Critical:
                    trace = TraceEventType.Critical;
                    break;

                case LogEventType.Error:
                    trace = TraceEventType.Error;
                    break;

                case LogEventType.Warning:
                    trace = TraceEventType.Warning;
                    break;

                case LogEventType.Information:
                    trace = TraceEventType.Information;
                    break;

                case LogEventType.Verbose:
                    trace = TraceEventType.Verbose;
                    break;

                default:
                    break;
            }

            return trace;
        }
    }

}
