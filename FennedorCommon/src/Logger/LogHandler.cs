using System;
using Fennedor.Common.Util;

namespace Fennedor.Common.Logger
{
	/// <summary>
	/// Defines the log handler for logging utilities.
	/// </summary>
	public class LogHandler
	{
		/// <summary>
		/// The prefered log level.
		/// </summary>
		protected LogLevel logLevel;

		/// <summary>
		/// A name for the log handler, used in some additional logging prefix.
		/// </summary>
		protected string name;
		
		/// <summary>
		/// Compared with "Local" in LogTimeStamp. Any other value, including null, gives UTC
		/// timestamps.
		/// </summary>
		protected string logDateTime;

		/// <summary>
		/// Default constructor for the log handler.
		/// </summary>
		public LogHandler()
		{
		}

		/// <summary>
		/// Construct a log handler with the given level.
		/// </summary>
		/// <param name="logLevel"></param>
		public LogHandler(LogLevel logLevel)
		{
			this.logLevel = logLevel;
		}

		/// <summary>
		/// Get/Set the log handlers identity.
		/// </summary>
		public virtual string Identity
		{
			get
			{
				return this.name;
			}
			set
			{
				this.name = value;
			}
		}
		
		/// <summary>
		/// Get/Set the log handlers level.
		/// </summary>
		public virtual LogLevel LogLevel
		{
			get
			{
				return this.logLevel;
			}
			set
			{
				this.logLevel = value;
			}
		}

		/// <summary>
		/// Determines if this log handler is at the given level.
		/// The logLevel is a lower or equal value to the level.
		/// </summary>
		/// <param name="logLevel">The log level being tested.
		/// Set the value to debug to always log.</param>
		/// <returns>True, if the log level is appropriate.</returns>
		public virtual bool IsLogLevel(LogLevel logLevel)
		{
			//Just test the number
			if (logLevel > this.logLevel)
			{
				// A message passes when its level value is not greater than the handler's, so a
				// handler also passes every level with a smaller enum value. The parameterless
				// constructor leaves the level at the enum's zero value.
				return false;
			}

			//It is always at this level
			return true;
		}

		/// <summary>
		/// Gets/Sets the log time stamp string use UTC/unix timestamp as default or local time if set to "Local" 
		/// </summary>
		public virtual string LogDateTime
		{
			get
			{
				return logDateTime;
			}
			set
			{
				logDateTime = value;
			}
		}

		/// <summary>
		/// Write the given log message without any
		/// timestamp and filtering.  This should be
		/// used where multipart information is logged.
		/// </summary>
		/// <param name="logText">the text entry to log.</param>
		/// <param name="values">the format values</param>
		public virtual void Write(string logText, params string[] values)
		{
			//Check for an empty string.
			if (logText == null)
			{
				// Write skips the level filter, timestamp, name prefix and line end; the text goes
				// out as is between BeginLog and EndLog.
				return;
			}

			//Begin a log operation
			if (this.BeginLog() == false)
			{
				return;
			}

			//Get the label;s, formatted only when values are given, as in WriteLine
			string logMessage = logText;
			if ((values != null) && (values.Length != 0))
			{
				logMessage = String.Format(logText, values);
			}

			//Send the message
			this.LogMessage(logMessage);

			//End a log operation
			this.EndLog();
		}

		/// <summary>
		/// Log a message at level, with a log message, and a bunch
		/// of substitution parameters.
		/// </summary>
		/// <param name="logLevel">the log level.</param>
		/// <param name="logText">The text being logged.
		/// Substitution parameters are used when this is a format string</param>
		/// <param name="values">Format values to substitute.</param>
		public virtual void WriteLine(LogLevel logLevel, string logText, params string[] values)
		{
			//Check for an empty string.
			if (logText == null)
			{
				return;
			}

			//Check the logging level
			if (logLevel > this.logLevel)
			{
				return;
			}

			//Construct the string.
			string logMessage = logText;
			if ((values != null) && (values.Length != 0))
			{
				// Formatting and the prefix are done before BeginLog, so a format exception is
				// thrown before any lock is taken. The timestamp, message and line end are then
				// written under one BeginLog/EndLog pair, giving
				// "<timestamp>\t<name>\tERROR:\t<message>\r\n".
				logMessage = String.Format(logText, values);
			}

			//Add the name and log level prefix to the message.
			switch (logLevel)
			{
				case LogLevel.FATAL:
					logMessage = String.Format("{0}\t{1}\t{2}", this.name, "FATAL:", logMessage);
					break;
				case LogLevel.FATALERROR:
					logMessage = String.Format("{0}\t{1}\t{2}", this.name, "ERROR+:", logMessage);
					break;
				case LogLevel.ERROR:
					logMessage = String.Format("{0}\t{1}\t{2}", this.name, "ERROR:", logMessage);
					break;
				case LogLevel.ERRORWARNING:
					logMessage = String.Format("{0}\t{1}\t{2}", this.name, "ERROR-:", logMessage);
					break;
				case LogLevel.WARNING:
					logMessage = String.Format("{0}\t{1}\t{2}", this.name, "WARN.:", logMessage);
					break;
				case LogLevel.WARNINGINFORMATION:
					logMessage = String.Format("{0}\t{1}\t{2}", this.name, "INFO.+:", logMessage);
					break;
				case LogLevel.INFORMATION:
					logMessage = String.Format("{0}\t{1}\t{2}", this.name, "INFO.:", logMessage);
					break;
				case LogLevel.INFORMATIONDEBUG:
					logMessage = String.Format("{0}\t{1}\t{2}", this.name, "INFO.-:", logMessage);
					break;
				case LogLevel.DEBUG:
					logMessage = String.Format("{0}\t{1}\t{2}", this.name, "DEBUG:", logMessage);
					break;
				case LogLevel.TRACE:
					logMessage = String.Format("{0}\t{1}\t{2}", this.name, "TRACE:", logMessage);
					break;
				default:
					logMessage = String.Format("{0}\t{1}\t{2}", this.name, "?????:", logMessage);
					break;
			}

			//Begin a log operation
			if (this.BeginLog() == false)
			{
				return;
			}

			//Insert the time stamp for the log message.
			this.LogTimeStamp();

			//Send the message
			this.LogMessage(logMessage);

			//Log the end stuff.
			this.LogLineEnd();

			//End a log operation
			this.EndLog();
		}

		#region Primitive LogHandler Methods

		/// <summary>
		/// Begin the logging operation.
		/// THe base class does nothing.
		/// </summary>
		/// <returns>false if the initial logging operation should not
		/// be continued.</returns>
		protected virtual bool BeginLog()
		{
			return true;
		}

		/// <summary>
		/// End the logging operation.
		/// The base class does nothing.
		/// </summary>
		/// <returns>True, if the logging operation was successful.</returns>
		protected virtual bool EndLog()
		{
			return true;
		}

		/// <summary>
		/// Log a timestamp for prefix for the log message. Use UTC/unix timestamp as default or local time if logDateTme is set to "Local". 
		/// </summary>
		/// <returns>true, if the timestamp was logged.</returns>
		protected virtual bool LogTimeStamp()
		{
			// Local time carries its UTC offset (zzz), while the default is UTC with a trailing Z.
			// Both formats include milliseconds.
			if (StringUtil.EqualsIgnoreCase(logDateTime, "Local"))
			{
				DateTime dateTime = DateTime.Now;
				string logDateTimeString = dateTime.ToString("yyyy-MM-ddTHH:mm:ss.fffzzz");
				return LogMessage(logDateTimeString + "\t");
			}
			else
			{
				DateTime utcDateTime = DateTime.UtcNow;
				string logDateTimeString = utcDateTime.ToString("yyyy-MM-ddTHH:mm:ss.fffZ");
				return LogMessage(logDateTimeString + "\t");
			}
		}

		/// <summary>
		/// Write the given log entry to the logging device.
		/// The base class dereferences a Console.Write call.
		/// </summary>
		/// <param name="logMessage"></param>
		/// <returns>true, if the log entry was successful.</returns>
		protected virtual bool LogMessage(string logMessage)
		{
			if (logMessage == null)
			{
				return false;
			}

			// The base handler writes to the console and adds no line end of its own;
			// FileLogHandler replaces this.
			Console.Write(logMessage);

			return true;
		}

		/// <summary>
		/// Log the log entry end.
		/// This is a \r\n line break for text files.
		/// </summary>
		/// <returns>true, if the log line end.</returns>
		protected virtual bool LogLineEnd()
		{
			return this.LogMessage("\r\n");
		}

		#endregion
	}
}
