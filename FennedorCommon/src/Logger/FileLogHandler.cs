using System;
using System.IO;
using System.Text;
using System.Threading;
using Fennedor.Common.Context;

namespace Fennedor.Common.Logger
{
	/// <summary>
	/// A log handler that logs to a file.
	/// </summary>
	public class FileLogHandler : LogHandler
	{
		/// <summary>
		/// The log directory.
		/// </summary>
		protected string logFileDirectory;

		/// <summary>
		/// The maximum size in bytes of a log file.
		/// </summary>
		protected long maxLogfileSize;

		/// <summary>
		/// The current log file.
		/// </summary>
		protected FileStream logFileStream;

		/// <summary>
		/// The Stream Writer for the current log file.
		/// </summary>
		protected StreamWriter logStreamWriter;

		/// <summary>
		/// A global mutex to gate access to the the logfile.
		/// </summary>
		protected Mutex logFileMutex;

		/// <summary>
		/// Create the default FileLogHandler.
		/// </summary>
		public FileLogHandler()
		{
			//Create the log mutex and don't worry about errors
			//as this is usually a noop.
			this.logFileMutex = null;

			//Set up the standard values.
			this.maxLogfileSize = FennedorIniConstants.LOGFILE_MAXSIZE_KB * 1024;
			// The mutex name is derived from this directory, so the constructor's
			// CreateLogFileMutex call keys it on ".".
			this.logFileDirectory = ".";

			//Default no file
			this.logFileStream = null;
			this.logStreamWriter = null;

			//Try to invoke it
			this.CreateLogFileMutex();
		}

		/// <summary>
		/// Gets the log file directory.
		/// </summary>
		public string LogFileDirectory
		{
			get { return this.logFileDirectory; }
		}

		/// <summary>
		/// Get the maximum size in bytes for this log file.
		/// </summary>
		public long MaxLogFileSize
		{
			get { return this.maxLogfileSize; }
		}

		/// <summary>
		/// Set/Reset the log file.
		/// </summary>
		/// <param name="logFileDirectory">the log file directory.</param>
		/// <param name="maxLogfileSize">the maximum bytes for log files.</param>
		public virtual void SetLogFile(string logFileDirectory, long maxLogfileSize)
		{
			//Canonicalize it.
			string newLogDirectory = logFileDirectory;
			// A trailing separator is trimmed so that "logs/" and "logs" name the same directory
			// and give the same mutex name.
			newLogDirectory = newLogDirectory.TrimEnd(Path.DirectorySeparatorChar);
			DirectoryInfo newLogDir = new DirectoryInfo(newLogDirectory);

			//Validate it
			if ((newLogDir.Exists) &&
			    (!newLogDir.Attributes.HasFlag(FileAttributes.ReadOnly)))
			{
				// A missing or read-only directory keeps the current file and directory, but the
				// size limit below is still applied.
				this.logFileDirectory = newLogDir.FullName;
				// The open file belongs to the old directory; the next line opens one in the new.
				this.CloseLog();
				// The mutex is recreated after the directory changes, because its name comes from
				// the directory path.
				this.CreateLogFileMutex();
			}
			else
			{
				string logString = String.Format("The specified LogUtility directory '{0}' is invalid.",
				                          newLogDirectory);
				FennedorLogger.LogError(logString);
				this.WriteTroubleLog(logString);
			}

			//And the maximum size information
			this.maxLogfileSize = maxLogfileSize;
		}

		#region LogHandler Methods

		/// <summary>
		/// Begin the logging operation.
		/// If the MAX_LOG_FILE_SIZE has been exceeded, then the current
		/// log file is closed an another log file opened.
		/// </summary>
		/// <returns>false if the initial logging operation should not
		/// be continued.</returns>
		protected override bool BeginLog()
		{
			//Acquire our lock.  We fail if we can't get it.
			if ((this.logFileMutex != null) &&
			    (!this.logFileMutex.WaitOne(FennedorConstants.LOG_LOCK_TIMEOUT_MS)))
			{
				// On timeout nothing is written, and WriteLine then skips EndLog, so there is
				// nothing to release here.
				string troubleLog = "The loghandler cannot be locked.";
				this.WriteTroubleLog(troubleLog);
				return false;
			}

			//If we have a file, then we'll want to see
			//if it's too big.  If it is, we close the file
			//before we then open a new one.
			if (this.logFileStream != null)
			{
				// The open file is kept until it reaches the size limit; only then is a new name
				// worked out with the current date. A file opened on an earlier day keeps
				// receiving entries while it stays under the limit.
				if (this.logFileStream.Length < this.maxLogfileSize)
				{
					return true;
				}
				this.CloseLog();
			}

			//We open a new file here.  First we find the appropriate file,
			//and then we'll try to open it.  If that fails, we write
			//to the console device instead.
			string logFileName;
			bool retVal = true;
			char suffixChar = 'a';
			while (true)
			{
				// Names run name_<yy-MM-dd>a, b, ... z. The first letter is taken whose file is
				// missing, or whose file is under the limit with no next-letter file. A restart
				// therefore appends to the latest file rather than an earlier one with room.
				logFileName = this.logFileDirectory + Path.DirectorySeparatorChar + this.name + "_" + this.GetFileNameDate() + suffixChar;
				logFileName += FennedorConstants.LOGFILE_EXTENSION;

				bool isFileExists = File.Exists(logFileName);
				long currentFileSize = 0;
				if (isFileExists)
				{
					FileInfo logFileInfo = new FileInfo(logFileName);
					currentFileSize = logFileInfo.Length;
				}

				bool isNextFileExists = File.Exists(this.logFileDirectory + Path.DirectorySeparatorChar + this.name + "_" + this.GetFileNameDate() + ((char) (suffixChar + 1)).ToString() + FennedorConstants.LOGFILE_EXTENSION);
				
				if (isFileExists == false || (currentFileSize < this.maxLogfileSize && isNextFileExists == false) )
				{
					break;
				}

				suffixChar++;
				// After 'z' the loop stops with logFileName still naming the 'z' file, which is
				// then reopened whatever its size.
				if (suffixChar > 'z')
				{
					break;
				}
			}

			// OpenOrCreate with FileShare.ReadWrite lets several processes append to one file, and
			// the named mutex keeps their writes apart.
			try
			{
				//Create a new FileStream
				FileStream tempfileStream = new FileStream(logFileName,
				                                           FileMode.OpenOrCreate,
				                                           FileAccess.Write,
				                                           FileShare.ReadWrite);
				//Start at the end, so a writer on a file that has content writes no byte order mark
				tempfileStream.Seek(0, SeekOrigin.End);

				//Create the StreamWriter
				StreamWriter tempStreamWriter = new StreamWriter(tempfileStream, Encoding.UTF8);

				//Commit these new streams now.
				this.logFileStream = tempfileStream;
				this.logStreamWriter = tempStreamWriter;
			}
			catch (Exception e)
			{
				//We can't open the file, so log the troubleshooting log.
				string logStr = String.Format("The logfile '{0}' cannot be opened, exception={1}.", logFileName, e.ToString());
				this.WriteTroubleLog(logStr);
				retVal = false;
			}

			//If we didn't start the operation, then
			//release the mutex after us.
			if ((retVal == false) && (this.logFileMutex != null))
			{
				// When the file cannot be opened, WriteLine stops without calling EndLog, so the
				// mutex taken above is released here.
				this.logFileMutex.ReleaseMutex();
			}
			return retVal;
		}

		/// <summary>
		/// End the logging operation.
		/// </summary>
		/// <returns>True, if the logging operation was successful.</returns>
		protected override bool EndLog()
		{
			//Kill our global lock.
			try
			{
				// ReleaseMutex throws when this thread does not own the mutex. That is ignored, so
				// EndLog always returns true.
				if (this.logFileMutex != null)
				{
					this.logFileMutex.ReleaseMutex();
				}
			}
			catch (Exception)
			{
				//Ignore it.
			}
			return true;
		}

		/// <summary>
		/// Close the current Log Streams
		/// </summary>
		/// <returns>Should always return true.</returns>
		protected bool CloseLog()
		{
			//Close our streams.
			try
			{
				//We kill the Stream Writer.  It doesn't
				//support a Dispose() method, so we'll
				//just close it.
				if (this.logStreamWriter != null)
				{
					try
					{
						this.logStreamWriter.Close();
					}
					catch (Exception)
					{
						//Ignore it
					}
					this.logStreamWriter = null;
				}

				//Now shut down the logFileStream.
				if (this.logFileStream != null)
				{
					try
					{
						this.logFileStream.Close();
					}
					catch (Exception)
					{
					}
					this.logFileStream = null;
				}
			}
			catch (Exception)
			{
				//Ignore it.
			}

			//We always return, this never fails.
			return true;
		}

		/// <summary>
		/// Write the given log entry to the current log file.
		/// </summary>
		/// <param name="logMessage"></param>
		/// <returns>true, if the log entry was successful.</returns>
		protected override bool LogMessage(string logMessage)
		{
			if (logMessage == null)
			{
				return false;
			}

			//Write it out.
			try
			{
				//Seek to the end of the current log file just to
				//make sure we are in sync.  This is important
				//when we do exception and hook writes to the log file
				this.logFileStream.Seek(0, SeekOrigin.End);

				//Do the log write
				this.logStreamWriter.Write(logMessage);
				// Flushed before EndLog releases the mutex, so the bytes reach the file while this
				// process still holds the lock.
				this.logStreamWriter.Flush();
			}
			catch (Exception)
			{
				//We can't log to the file, so write it to the trouble log
				try
				{
					// If no stream is open this line throws as well, and the inner catch absorbs
					// it.
					string logString = String.Format("Cannot append to end of logfile '{0}'.", this.logFileStream.Name);
					this.WriteTroubleLog(logString);
				}
				catch (Exception)
				{
				}
				return false;
			}
			return true;
		}

		/// <summary>
		/// Write an error into the trouble log.  The trouble log
		/// is the console device.
		/// </summary>
		/// <param name="logEntry">the log entry to write.</param>
		/// <returns>Returns true</returns>
		protected bool WriteTroubleLog(string logEntry)
		{
			try
			{
				Console.WriteLine(String.Format("LogHandler:\t{0}\n", logEntry));
			}
			catch (Exception)
			{
			}
			return true;
		}

		#endregion

		#region Utility Functions

		/// <summary>
		/// Return our logFileName timestamp that we base
		/// our log file names on.
		/// </summary>
		/// <returns>The date string.</returns>
		protected string GetFileNameDate()
		{
			//We do a UTC rolling logFileName.
			return DateTime.UtcNow.ToString("yy-MM-dd");
		}

		/// <summary>
		/// Create a global log file mutex so we can put a
		/// lock on multiple applications writing to the same
		/// log file/directory.
		/// </summary>
		/// <returns>True, if the logfile mutex object is created.</returns>
		protected bool CreateLogFileMutex()
		{
			//Make a number out of the physical path string
			//so we have a unique log file name.
			short sum = 0;
			for (short i = 0; i < this.logFileDirectory.Length; i++)
			{
				// Char codes are summed with wraparound into 16 bits. For example, "." gives 46
				// and the name "LogHandler:002E". Different paths with the same sum share one
				// mutex.
				sum = (short) (sum + this.logFileDirectory[i]);
			}

			//Construct the mutex name string, and then create the object.
			string logFileMutexName = String.Format("LogHandler:{0:X04}", sum);

			//If we already have a log handler, then we'll want
			//to release it since we are about to make a new one.
			if (this.logFileMutex != null)
			{
				try
				{
					// Releasing a mutex this thread does not own throws; that is ignored before
					// the old handle is closed.
					this.logFileMutex.ReleaseMutex();
				}
				catch(Exception)
				{
					//Ignore it.
				}
				this.logFileMutex.Close();
			}

			//Create it here
			try
			{
				// A named mutex is shared across processes, which lets several applications gate
				// the same directory. initiallyOwned false leaves it unlocked until BeginLog waits
				// on it.
				this.logFileMutex = new Mutex(false, logFileMutexName);
			}
			catch (Exception)
			{
				this.logFileMutex = null;
			}

			if (this.logFileMutex == null)
			{
				string logString = String.Format("the LogUtility mutex object for '{0}' cannot be created(Id={1}).",
				                          this.logFileDirectory, logFileMutexName);
				this.WriteTroubleLog(logString);
				return false;
			}
			return true;
		}

		#endregion

	}
}
