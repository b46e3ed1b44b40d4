/*
 * Writes log lines to the handler of the task that FennedorContext reports as current, so each
 * message lands in that task's own log. Every entry point goes through one of two Log overloads.
 * Each overload returns silently when there is no current task, the task is not an ITaskLogger, it
 * has no LogHandler, or the handler rejects the level. Only after those checks is the message
 * formatted and written.
 */
using System;
using Fennedor.Common.Scheduler;
using Fennedor.Common.Context;

namespace Fennedor.Common.Logger
{
    public class FennedorTaskLogger : FennedorLogger
    {

        /// <summary>
        /// Private, so the class is used only through its static methods.
        /// </summary>
        private FennedorTaskLogger(): base() {
        }

        public static void LogInfo(string logMessage, params object[] values)
        {
            Log(LogLevel.INFORMATION, logMessage, values);
        }

        public static void LogWarn(string logMessage, params object[] values)
        {
            Log(LogLevel.WARNING, logMessage, values);
        }

        public static void LogError(string logMessage, params object[] values)
        {
            Log(LogLevel.ERROR, logMessage, values);
        }

        /// <summary>
        /// Takes delegates so the message and its arguments are built only after every check
        /// passes; a rejected level never invokes them. logParams may be null.
        /// </summary>
        protected static void Log(LogLevel logLevel, Func<string> logMessage, Func<string[]> logParams)
        {

            // get the current task
            ITask task = FennedorContext.CurrentTask;
            if (task == null)
            {
                return;
            }

            // we only log if the task is a Task logger
            if (!(task is ITaskLogger))
            {
                return;
            }

            LogHandler logHandler = ((ITaskLogger)task).LogHandler;
            if (logHandler == null)
            {
                return;
            }
            if (!logHandler.IsLogLevel(logLevel))
            {
                return;
            }

            string msgString = logMessage();

            string[] values = null;
            if (logParams != null)
            {
                values = logParams();
            }

            if (values != null && values.Length > 0)
            {
                try
                {
                    // A string[] passes as the object[] argument list, so each element fills one
                    // placeholder: "Task {0} took {1} ms" with ["load", "250"] gives "Task load
                    // took 250 ms". If formatting throws, the unformatted text is written.
                    msgString = String.Format(msgString, values);
                }
                catch (Exception)
                {
                }
            }

            logHandler.WriteLine(logLevel, msgString);
        }

        protected static void Log(LogLevel logLevel, string logMessage, params object[] values)
        {
            ITask task = FennedorContext.CurrentTask;
            if (task == null)
            {
                return;
            }

            // we only log if the task is a Task logger
            if (!(task is ITaskLogger))
            {
                return;
            }

            LogHandler logHandler = ((ITaskLogger)task).LogHandler;
            if (logHandler == null)
            {
                return;
            }
            if (!logHandler.IsLogLevel(logLevel))
            {
                return;
            }


            string msgString = logMessage;
            if (values != null && values.Length > 0)
            {
                try
                {
                    // A template such as "{2}" with only two values throws FormatException here,
                    // and the raw logMessage is written instead.
                    msgString = String.Format(logMessage, values);
                }
                catch (Exception)
                {
                }
            }

            logHandler.WriteLine(logLevel, msgString);
        }
    }
}
