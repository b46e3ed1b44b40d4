using System;
using Fennedor.Common.Context;
using Fennedor.Common.Util;

namespace Fennedor.Common.Logger
{
	/// <summary>
	/// A generic static logger class.
	/// </summary>
	public class FennedorLogger
	{
		/// <summary>
		/// Log at trace level.
		/// </summary>
		/// <param name="logMessage">the log message.</param>
		/// <param name="values">format values.</param>
		public static void LogTrace(string logMessage, params object[] values)
		{
			Log(LogLevel.TRACE, logMessage, values);
		}

		/// <summary>
		/// Log at debug level.
		/// </summary>
		/// <param name="logMessage">the log message.</param>
		/// <param name="values">format values.</param>
		public static void LogDebug(string logMessage, params object[] values)
		{
			Log(LogLevel.DEBUG, logMessage, values);
		}

		/// <summary>
		/// Log at debug level, but lazily.  Good if there is an excessive amount
		/// of code and processing involved for the default debug message.
		/// </summary>
		/// <param name="logMessage">a function to produce the log message.</param>
		public static void LogDebug(Func<string> logMessage)
		{
			// The message function runs only after the level check in Log, so its cost is paid
			// only when the message will be written.
			Log(LogLevel.DEBUG, logMessage, null);
		}

		/// <summary>
		/// Log at debug level, but lazily.  Good if there is an excessive amount
		/// of code and processing involved for the default debug message.
		/// </summary>
		/// <param name="logMessage">a function to produce the log message.</param>
		/// <param name="logParams">a function to produce the format values.</param>
		public static void LogDebug(Func<string> logMessage, Func<string[]> logParams)
		{
			Log(LogLevel.DEBUG, logMessage, logParams);
		}

		/// <summary>
		/// Log at info level.
		/// </summary>
		/// <param name="logMessage">the log message.</param>
		/// <param name="values">the format values.</param>
		public static void LogInfo(string logMessage, params object[] values)
		{
			Log(LogLevel.INFORMATION, logMessage, values);
		}

		/// <summary>
		/// Log a message at info level but lazily.  Useful when the
		/// processing for the log message is excessive.
		/// </summary>
		/// <param name="logMessage">a function to produce the log message.</param>
		public static void LogInfo(Func<string> logMessage)
		{
			Log(LogLevel.INFORMATION, logMessage, null);
		}

		/// <summary>
		/// Log a message at info level but lazily.  Useful when the
		/// processing for the log message and values is excessive.
		/// </summary>
		/// <param name="logMessage">a function to produce the log message.</param>
		/// <param name="logParams">a function to produce the format values.</param>
		public static void LogInfo(Func<string> logMessage, Func<string[]> logParams)
		{
			Log(LogLevel.INFORMATION, logMessage, logParams);
		}

		/// <summary>
		/// Log at warn level.
		/// </summary>
		/// <param name="logMessage">the log message.</param>
		/// <param name="values">the format values.</param>
		public static void LogWarn(string logMessage, params object[] values)
		{
			Log(LogLevel.WARNING, logMessage, values);
		}

		/// <summary>
		/// Log a message at warn level but lazily.  Useful when the
		/// processing for the log message is excessive.
		/// </summary>
		/// <param name="logMessage">a function to produce the log message.</param>
		public static void LogWarn(Func<string> logMessage)
		{
			Log(LogLevel.WARNING, logMessage, null);
		}

		/// <summary>
		/// Log a message at warn level but lazily.  Useful when the
		/// processing for the log message and values is excessive.
		/// </summary>
		/// <param name="logMessage">a function to produce the log message.</param>
		/// <param name="logParams">a function to produce the format values.</param>
		public static void LogWarn(Func<string> logMessage, Func<string[]> logParams)
		{
			Log(LogLevel.WARNING, logMessage, logParams);
		}

		/// <summary>
		/// Log at error level.
		/// </summary>
		/// <param name="logMessage">the log message.</param>
		/// <param name="values">the format values.</param>
		public static void LogError(string logMessage, params object[] values)
		{
			Log(LogLevel.ERROR, logMessage, values);
		}

		/// <summary>
		/// Log a message at error level, lazily.
		/// </summary>
		/// <param name="logMessage">a function to produce the log message.</param>
		public static void LogError(Func<string> logMessage)
		{
			Log(LogLevel.ERROR, logMessage, null);
		}

		/// <summary>
		/// Log a message at error level, lazily.
		/// </summary>
		/// <param name="logMessage">a function to produce the log message.</param>
		/// <param name="logParams">a function to produce the format values. </param>
		public static void LogError(Func<string> logMessage, Func<string[]> logParams)
		{
			Log(LogLevel.ERROR, logMessage, logParams);
		}

		/// <summary>
		/// Log an exception at standard error.  This logger function
		/// avoids logging the same exception.  By default, this is logged
		/// at log level ERROR.
		/// </summary>
		/// <param name="e">the exception being logged.</param>
		public static void LogException(Exception e)
		{
			//Validate the context data
			FennedorContext context = FennedorContext.CurrentContext;
			if (context.LogHandler == null)
			{
				return;
			}

			//See if we have already log the exception once
			if (context.IsLastException(e))
			{
				return;
			}

			//Log the exception
			string exceptionString = e.ToString();
			// Passed with no format values, so braces in the exception text are written as they
			// are. The level is not checked here; the base WriteLine filters it.
			context.LogHandler.WriteLine(LogLevel.ERROR, exceptionString);
		}

		/// <summary>
		/// Log a performance duration message.
		/// </summary>
		/// <param name="msg">the message to conjunction with the duration.</param>
		/// <param name="start">the start timestamp in millis (if -1 then it logs the raw string).</param>
		/// <param name="end">the end timestamp in millis, if less than start, logs only the raw string.</param>
		/// <param name="limit">the duration limit, causes a warning if the duration is larger than the given amount.</param>
		public static void LogDuration(string msg, long start, long end, long limit)
		{
			//Validate the context data
			FennedorContext context = FennedorContext.CurrentContext;
			if (context.LogHandler == null)
			{
				return;
			}

			//This is usually the standard
			FennedorLogHandler handler = (FennedorLogHandler) context.LogHandler;

			//Log it.
			try
			{
				//Just log the string,
				if (start < 0)
				{
					handler.LogPerformance(LogLevel.INFORMATION, msg);
				}
				    //Just log the starting time
				else if (end < 0)
				{
					handler.LogPerformance(LogLevel.INFORMATION, ";;" + msg + ";start=" + DateTimeUtil.GetTimestampMillisDateTimeAsString(start));
				}
				    //Log the duration
				else
				{
					//Compute the duration
					long dur = end - start;
					// Example: start 1000 and end 1750 give
					// ";750;msg;duration=750;start=...;end=...", and with a limit of 500 this line
					// is logged as a warning.
					string durationText = ";" + dur + ";" + msg + ";duration=" + dur + ";start=" + DateTimeUtil.GetTimestampMillisDateTimeAsString(start) + ";end=" + DateTimeUtil.GetTimestampMillisDateTimeAsString(end);

					//Warn when the duration exceeds the limit.  We add semicolons so that excel won't recognize
					//it automatically as a date (to get the raw output).
					if (limit > 0 &&  dur > limit)
					{
						// A limit of 0 or less never warns. Over the limit, the current
						// performance point, if any, is also logged at WARNING.
						handler.LogPerformance(LogLevel.WARNING, durationText);

						//Log the current performance point, if any.
						if (PerformancePoint.GetCurrentPerformancePoint()!=null)
						{
							PerformancePoint.GetCurrentPerformancePoint().Log(LogLevel.WARNING, handler);
						}
					}
					else
					{
						handler.LogPerformance(LogLevel.INFORMATION, durationText);
					}
				}
			}
			catch (Exception e)
			{
				// Errors while writing the performance line go to the normal log instead of
				// reaching the caller.
				LogException(e);
			}

		}

		/// <summary>
		/// Log a database execution message.
		/// </summary>
		/// <param name="database">a standard data base object.</param>
		/// <param name="sql">the sql command about to be executed.</param>
		public static void LogSQL(FennedorDataBase database, string sql)
		{
			//Validate the parameters
			if ((database == null) || (sql == null))
			{
				// A null database or sql writes nothing.
				return;
			}

			//Validate the context data
			FennedorContext context = FennedorContext.CurrentContext;
			if (context.LogHandler == null)
			{
				return;
			}

			//This is usually the standard
			FennedorLogHandler handler = (FennedorLogHandler) context.LogHandler;

			//Log the database message, including the database information.
			handler.LogSQL(LogLevel.INFORMATION, database, sql);
		}

		/// <summary>
		/// Log a memory/GC utilization string.
		/// </summary>
		/// <param name="memoryMap">the memory map </param>
		public static void LogMemory(FennedorMap memoryMap)
		{
			//Validate the parameters
			if (memoryMap == null)
			{
				return;
			}

			//Validate the context data
			FennedorContext context = FennedorContext.CurrentContext;
			if (context.LogHandler == null)
			{
				return;
			}

			//This is usually the standard
			FennedorLogHandler handler = (FennedorLogHandler) context.LogHandler;

			//Log the memory message.
			handler.LogMemory(LogLevel.INFORMATION, memoryMap.ToString());
		}


		#region Utility Logging Methods

		/// <summary>
		/// Protect constructor since this is a utility class.
		/// </summary>
		protected FennedorLogger()
		{
		}

		/// <summary>
		/// Write the log message.
		/// </summary>
		/// <param name="logLevel">the log level the message is logged at. </param>
		/// <param name="logMessage">the log message, possibly a format string.</param>
		/// <param name="logParams">the values are specific useful to format strings.</param>
		protected static void Log(LogLevel logLevel, Func<string> logMessage, Func<string[]> logParams)
		{
			//Validate the context data
			FennedorContext context = FennedorContext.CurrentContext;
			if (context.LogHandler == null)
			{
				return;
			}

			//Check the log level
			if (context.LogHandler.IsLogLevel(logLevel) == false)
			{
				// Nothing is built before this check, so the lazy delegates never run for filtered
				// levels.
				return;
			}

			//Get the log message (this only happens if we at this log level)
			//Construct the message out of the values.
			string logText = logMessage();
			string[] logValues = null;
			if (logParams != null)
			{
				logValues = logParams();
			}
			// Formatting happens only when values are given, so a message with braces and no
			// values is logged as written.
			if ((logValues != null) && (logValues.Length != 0))
			{
				try
				{
					// A format error, such as fewer values than placeholders, is ignored and the
					// unformatted text is logged.
					logText = String.Format(logText, logValues);
				}
				catch (Exception)
				{
					//Value format error
				}
			}
			
			//Write out any thing we need to 
			context.LogHandler.WriteLine(logLevel, logText);
		}

		/// <summary>
		/// Write the log message.
		/// </summary>
		/// <param name="logLevel"></param>
		/// <param name="logMessage"></param>
		/// <param name="values"></param>
		protected static void Log(LogLevel logLevel, string logMessage, params object[] values)
		{
			
			//Validate the context data
			FennedorContext context = FennedorContext.CurrentContext;
			// Every log call does nothing while the context has no log handler.
			if (context.LogHandler == null)
			{
				return;
			}

			//Check the log level
			if (context.LogHandler.IsLogLevel(logLevel) == false)
			{
				return;
			}

			//Construct the message out of the values.
			string logText = logMessage;
			if ((values != null) && (values.Length != 0))
			{
				try
				{
					logText = String.Format(logMessage, values);
				}
				catch (Exception)
				{	
					//Value format error
				}
			}

			//Write out any thing we need to 
			context.LogHandler.WriteLine(logLevel, logText);
		}

		#endregion

	}
}
