/*
 * Fans each log line out to a console handler, a main file handler and an ERROR-only exception
 * file handler, and keeps optional DEBUG-level file handlers for SQL (one per database name),
 * memory and performance output. Setting Identity, LogLevel or LogDateTime pushes the value down
 * to whichever of those child handlers already exist, so handlers enabled later do not receive it.
 * File handlers get their directory and size limit only through the matching SetLogFile,
 * SetSQLLogFile, SetMemoryLogFile or SetPerformanceLogFile call, so each Enable call must come
 * before its setter. Cleanup deletes old files found through the main file handler's directory and
 * identity. CleanupArchive points the shared daily archiver at an Archive subfolder of that
 * directory and hands off to it.
 */
using Fennedor.Common.Context;
using Fennedor.Common.Logger;
using System;
using System.IO;
using Fennedor.Common.Util;
using Fennedor.Common.Archiver;

namespace Fennedor.Common.Logger
{
    /// <summary>
    /// Composite handler fanning out to console, main file, exception file, plus optional SQL,
    /// memory and performance files.
    /// </summary>
    public class FennedorLogHandler : LogHandler
    {
        /// <summary>
        /// Only stored and exposed through PerformanceLogDurationMillis; no method of this class
        /// reads it.
        /// </summary>
        protected long performanceLogDurationMillis;
        /// <summary>
        /// Null until EnableConsoleLog, so by default nothing is written to the console.
        /// </summary>
        protected LogHandler consoleLogHandler;
        /// <summary>
        /// Always created as a FileLogHandler in the constructor; the FileLogHandler property and
        /// the cleanup methods cast it back to that type.
        /// </summary>
        protected LogHandler fileLogHandler;
        /// <summary>
        /// Receives only ERROR lines, through WriteLine by message level and through Write by this
        /// handler's level.
        /// </summary>
        protected LogHandler fileExceptionLogHandler;
        /// <summary>
        /// Null until EnableMemoryLog; while null, LogMemory and SetMemoryLogFile do nothing.
        /// </summary>
        protected LogHandler memoryFileLogHandler;
        /// <summary>
        /// Null until EnablePerformanceLog; while null, LogPerformance and SetPerformanceLogFile do
        /// nothing.
        /// </summary>
        protected LogHandler performanceFileLogHandler;
        /// <summary>
        /// Maps database name to its FileLogHandler. It is null until the first EnableSQLLog, and
        /// IsSQLLogEnabled tests exactly that.
        /// </summary>
        protected FennedorMap sqlLogHandlerMap;


        /// <summary>
        /// 0 disables cleanup in GetFilesReadyForCleanup.
        /// </summary>
        protected uint fennedorLogRetentionDays = FennedorIniConstants.Fennedor_DEFAULT_LOG_RETENTION_DAYS;
        /// <summary>
        /// Only stored and exposed through FennedorLogArchiver; nothing in this class reads it.
        /// </summary>
        protected bool fennedorLogArchiver = false;
        /// <summary>
        /// When true, cleanup and archive status messages are also echoed to the console as well as
        /// logged.
        /// </summary>
        protected bool cleanupShowConsole = false;

        /// <summary>
        /// Without an argument the handler starts at ERROR level.
        /// </summary>
        public FennedorLogHandler(): this(LogLevel.ERROR)
        {
        }


        public FennedorLogHandler(LogLevel logLevel)
        {
            // Assigns the field, not the LogLevel property, so the two file handlers keep whatever
            // level their own constructor gives until LogLevel is set.
            this.logLevel = logLevel;
            this.consoleLogHandler = null;
            // Both file handlers exist from construction, but need SetLogFile before they have a
            // directory.
            this.fileLogHandler = new FileLogHandler();
            this.fileExceptionLogHandler = new FileLogHandler();
            this.memoryFileLogHandler = null;
            this.performanceFileLogHandler = null;
            this.sqlLogHandlerMap = null;
        }

        /// <summary>
        /// This is a direct cast, so a null field gives null, which the cleanup methods check for.
        /// </summary>
        public FileLogHandler FileLogHandler
        {
            get
            {
                return (FileLogHandler)fileLogHandler;
            }
        }

        public virtual void EnableConsoleLog()
        {
            // Each call replaces the console handler. It copies only the current level, so an
            // Identity or LogDateTime set earlier is not passed to it.
            this.consoleLogHandler = new LogHandler(this.logLevel);
        }

        /// <summary>
        /// The new handler has no directory until SetSQLLogFile is called with the same name, and
        /// LogSQL finds it only when database.Name equals that name.
        /// </summary>
        public virtual void EnableSQLLog(string name, string prefix)
        {
            if (this.sqlLogHandlerMap == null)
            {
                this.sqlLogHandlerMap = new FennedorMap();
            }
            LogHandler l_logHandler = new FileLogHandler();
            // One DEBUG-level file per database name. For example, prefix P and name db1 give
            // identity P_db1_SQLLog. Enabling the same name again replaces its handler.
            l_logHandler.Identity = prefix + "_" + name + "_" + "SQLLog";
            l_logHandler.LogLevel = LogLevel.DEBUG;
            this.sqlLogHandlerMap.SetValue(name, l_logHandler);
        }

        /// <summary>
        /// GetFilesReadyForCleanup only supports Fennedor.Common.Logger.FileLogHandler
        /// </summary>
        public virtual string[] GetFilesReadyForCleanup()
        {
            // Returning null here makes Cleanup log that nothing is ready.
            if (fennedorLogRetentionDays == 0)
            {
                FennedorLogger.LogInfo("FennedorLogHandler.GetFilesReadyForCleanup, log files cleanup ignored, retention days is 0");
                return null;
            }

            // allow it to be null
            FileLogHandler fileLogHandler = this.FileLogHandler;
            if (fileLogHandler == null)
            {
                FennedorLogger.LogWarn("FennedorLogHandler.GetFilesReadyForCleanup, log files cleanup ignored, no file log handler");
                return null;
            }

            // The same directory and identity also locate the archive folder and archive name in
            // the two archive methods.
            string directory = fileLogHandler.LogFileDirectory;
            // Matches every file whose name starts with the main identity. This includes names
            // with the _Exceptions_ suffix, since those share the prefix.
            string[] filterPattern = {fileLogHandler.Identity + "*.*"};

            // Returns whatever PathUtil selects under the resolved directory for the retention
            // limit, or null or empty when nothing matches. Cleanup treats those two results the
            // same way.
            return PathUtil.GetFilesOlderThanDays(new ConfigPath(directory).Path, filterPattern, fennedorLogRetentionDays);

        }

        /// <summary>
        /// Cleanup only supports Fennedor.Common.Logger.FileLogHandler
        /// </summary>
        public virtual void Cleanup()
        {
            // This call is virtual, so a subclass can change which files are deleted without
            // touching the delete loop.
            string[] logFilenames = this.GetFilesReadyForCleanup();
            if (logFilenames == null || logFilenames.Length == 0)
            {
                FennedorLogger.LogInfo("FennedorLogHandler.Cleanup, no log files ready for cleanup");
                if (this.cleanupShowConsole == true)
                {
                    Console.WriteLine("FennedorLogHandler.Cleanup, no log files ready for cleanup");
                }
                return;
            }

            DateTime now = DateTimeUtil.GetCurrentDateTimeUTC();
            // Used only in the message. Which files are selected is decided by PathUtil from the
            // same day count.
            DateTime lastLogFileDate = now.AddDays(-fennedorLogRetentionDays);
            foreach (string logFilename in logFilenames)
            {
                // Each file fails on its own, so one locked file does not stop deleting the rest.
                try
                {
                    // The last write time is read before the delete, because the deleted file can
                    // no longer report it for the message.
                    DateTime lastWriteTime = File.GetLastWriteTimeUtc(logFilename);
                    File.Delete(logFilename);
                    String msg = "FennedorLogHandler.Cleanup, delete log file " + logFilename + " cause last modification time " + lastWriteTime + " is older than " + fennedorLogRetentionDays + " days limit " + lastLogFileDate;
                    FennedorLogger.LogInfo(msg);
                    if (this.cleanupShowConsole == true)
                    {
                        Console.WriteLine(msg);
                    }
                }
                catch (Exception e)
                {
                    // A failed delete is only logged here and is never echoed to the console, even
                    // when cleanupShowConsole is true.
                    FennedorLogger.LogException(e);
                }
            }
        }

        /// <summary>
        /// GetFilesReadyForCleanupArchive only supports Fennedor.Common.Logger.FileLogHandler
        /// </summary>
        public virtual string[] GetFilesReadyForCleanupArchive()
        {

            // allow it to be null
            FennedorDailyArchiver dailyArchiver = (FennedorDailyArchiver)FennedorArchiverFactory.ArchiverFactory.GetArchiver(FennedorArchiverEnum.DAILY);
            // Because the cast is direct, a factory result of another archiver type throws
            // InvalidCastException here; only a null result reaches this check.
            if (dailyArchiver == null)
            {
                FennedorLogger.LogWarn("FennedorLogHandler.GetFilesReadyForCleanupArchive ignored, dailyArchiver is null");
                if (this.cleanupShowConsole == true)
                {
                    Console.WriteLine("FennedorLogHandler.GetFilesReadyForCleanupArchive ignored, dailyArchiver is null");
                }
                return null;
            }

            // allow it to be null
            FileLogHandler fileLogHandler = this.FileLogHandler;
            if (fileLogHandler == null)
            {
                FennedorLogger.LogWarn("FennedorLogHandler.GetFilesReadyForCleanupArchive ignored, fileLogHandler is null");
                if (this.cleanupShowConsole == true)
                {
                    Console.WriteLine("FennedorLogHandler.GetFilesReadyForCleanupArchive ignored, fileLogHandler is null");
                }
                return null;
            }

            // For example, main directory D and identity App give archive path D/Archive and
            // archive name App.logs.
            string dailyArchivePath = Path.Combine(fileLogHandler.LogFileDirectory, "Archive");
            dailyArchiver.ArchiveName = fileLogHandler.Identity + ".logs";
            dailyArchiver.ArchivePath = dailyArchivePath;
            // Name and path are assigned on the archiver right before each call, so this method
            // and CleanupArchive always point it at the same archive.
            return dailyArchiver.GetFilesReadyForCleanupArchive();
        }

        public virtual void CleanupArchive()
        {
            // allow it to be null
            FennedorDailyArchiver dailyArchiver = (FennedorDailyArchiver)FennedorArchiverFactory.ArchiverFactory.GetArchiver(FennedorArchiverEnum.DAILY);
            if (dailyArchiver == null)
            {
                FennedorLogger.LogWarn("FennedorLogHandler.CleanupArchive ignored, dailyArchiver is null");
                if (this.cleanupShowConsole == true)
                {
                    Console.WriteLine("FennedorLogHandler.CleanupArchive ignored, dailyArchiver is null");
                }
                return;
            }

            // allow it to be null
            FileLogHandler fileLogHandler = this.FileLogHandler;
            if (fileLogHandler == null)
            {
                FennedorLogger.LogWarn("FennedorLogHandler.CleanupArchive ignored, fileLogHandler is null");
                if (this.cleanupShowConsole == true)
                {
                    Console.WriteLine("FennedorLogHandler.CleanupArchive ignored, fileLogHandler is null");
                }
                return;
            }
            // This repeats the setup in GetFilesReadyForCleanupArchive, and the two must stay
            // identical so that cleanup acts on the same archive that was inspected.
            string dailyArchivePath = Path.Combine(fileLogHandler.LogFileDirectory, "Archive");
            dailyArchiver.ArchiveName = fileLogHandler.Identity + ".logs";
            dailyArchiver.ArchivePath = dailyArchivePath;
            dailyArchiver.CleanupArchive();
        }

        public virtual Boolean IsSQLLogEnabled()
        {
            // This is true after any EnableSQLLog, even when no SQL directory has been set yet.
            return this.sqlLogHandlerMap != null;
        }

        /// <summary>
        /// Propagates only to the console and main file handlers; the exception, SQL, memory and
        /// performance handlers keep their own value.
        /// </summary>
        public override string LogDateTime
        {
            get
            {
                return this.logDateTime;
            }
            set
            {
                // The value is stored on this handler as well as passed on, so the getter returns
                // it even when no child handler exists.
                this.logDateTime = value;
                if (this.consoleLogHandler != null)
                {
                    this.consoleLogHandler.LogDateTime = value;
                }
                if (fileLogHandler != null)
                {
                    fileLogHandler.LogDateTime = value;
                }
            }
        }

        public virtual void EnableMemoryLog(string name)
        {
            // Each call replaces the earlier memory handler. The identity is the name as given,
            // with no prefix or suffix added.
            this.memoryFileLogHandler = new FileLogHandler();
            this.memoryFileLogHandler.Identity = name;
            this.memoryFileLogHandler.LogLevel = LogLevel.DEBUG;
        }


        public virtual bool IsMemoryLogEnabled()
        {
            return this.memoryFileLogHandler != null;
        }

        public virtual void EnablePerformanceLog(string name)
        {
            // Each call replaces the earlier performance handler, and the identity is the name
            // unchanged.
            this.performanceFileLogHandler = new FileLogHandler();
            this.performanceFileLogHandler.Identity = (name);
            this.performanceFileLogHandler.LogLevel = LogLevel.DEBUG;
        }


        /// <summary>
        /// The exception file gets its own identity suffix so its files are kept apart from the
        /// main log.
        /// </summary>
        public override string Identity
        {
            set
            {
                if (this.consoleLogHandler != null)
                {
                    this.consoleLogHandler.Identity = value;
                }
                if (this.fileLogHandler != null)
                {
                    this.fileLogHandler.Identity = value;
                }
                if (this.fileExceptionLogHandler != null)
                {
                    // For example, identity App gives App_Exceptions_ here. That name still starts
                    // with App, so the cleanup pattern App*.* also matches exception files.
                    this.fileExceptionLogHandler.Identity = value + "_Exceptions_";
                }
            }
        }

        /// <summary>
        /// SQL, memory and performance handlers are not changed and stay at DEBUG.
        /// </summary>
        public override LogLevel LogLevel
        {
            set
            {
                // The stored level is also what Write uses to pick the exception file and what
                // EnableConsoleLog passes to a new console handler.
                this.logLevel = value;
                if (this.consoleLogHandler != null)
                {
                    this.consoleLogHandler.LogLevel = value;
                }
                if (this.fileLogHandler != null)
                {
                    this.fileLogHandler.LogLevel = value;
                }
                if (this.fileExceptionLogHandler != null)
                {
                    this.fileExceptionLogHandler.LogLevel = value;
                }
            }
        }

        /// <summary>
        /// The main file and the exception file share one directory and size limit; only their
        /// identities keep their files apart.
        /// </summary>
        public virtual void SetLogFile(string logFileDirectory, long maxLogfileSize)
        {
            if (this.fileLogHandler != null)
            {
                ((FileLogHandler)this.fileLogHandler).SetLogFile(logFileDirectory, maxLogfileSize);
            }

            if (this.fileExceptionLogHandler != null)
            {
                ((FileLogHandler)this.fileExceptionLogHandler).SetLogFile(logFileDirectory, maxLogfileSize);
            }
        }

        /// <summary>
        /// The id must equal the name given to EnableSQLLog. An unknown id, or a call made before
        /// any EnableSQLLog, is ignored without a message.
        /// </summary>
        public virtual void SetSQLLogFile(string id, String logFileDirectory_p, long maxLogfileSize)
        {
            if (this.sqlLogHandlerMap != null)
            {
                FileLogHandler l_fileLogHandler = (FileLogHandler)this.sqlLogHandlerMap.GetValue(id);
                if (l_fileLogHandler != null)
                {
                    l_fileLogHandler.SetLogFile(logFileDirectory_p, maxLogfileSize);
                }
            }
        }

        /// <summary>
        /// This has no effect unless EnableMemoryLog ran first.
        /// </summary>
        public virtual void SetMemoryLogFile(String logFileDirectory_p, long maxLogfileSize)
        {
            if (this.memoryFileLogHandler != null)
            {
                ((FileLogHandler)this.memoryFileLogHandler).SetLogFile(logFileDirectory_p, maxLogfileSize);
            }
        }

        /// <summary>
        /// This has no effect unless EnablePerformanceLog ran first.
        /// </summary>
        public virtual void SetPerformanceLogFile(string logFileDirectory_p, long maxLogfileSize)
        {
            if (this.performanceFileLogHandler != null)
            {
                ((FileLogHandler)this.performanceFileLogHandler).SetLogFile(logFileDirectory_p, maxLogfileSize);
            }
        }

        /// <summary>
        /// The value is only stored and returned here; archiving itself does not check it.
        /// </summary>
        public bool FennedorLogArchiver
        {
            get
            {
                return this.fennedorLogArchiver;
            }
            set
            {
                this.fennedorLogArchiver = value;
            }
        }

        /// <summary>
        /// Because the type is uint, negative values are impossible here; 0 is accepted and turns
        /// cleanup off.
        /// </summary>
        public uint FennedorLogRetentionDays
        {
            get
            {
                return this.fennedorLogRetentionDays;
            }
            set
            {
                this.fennedorLogRetentionDays = value;
            }
        }

        public bool CleanupShowConsole
        {
            get
            {
                return this.cleanupShowConsole;
            }
            set
            {
                this.cleanupShowConsole = value;
            }
        }

        /// <summary>
        /// Accepts text from configuration. Null, negative or unparsable input falls back to the
        /// default; 0 is accepted and turns cleanup off.
        /// </summary>
        public void SetFennedorLogRetentionDays(string days)
        {
            // Examples: "14" sets 14, "0" sets 0, "-3" takes the default, "abc" throws
            // FormatException and takes the default, and "99999999999" throws OverflowException
            // and takes the default.
            try
            {
                if (days == null)
                {
                    fennedorLogRetentionDays = FennedorIniConstants.Fennedor_DEFAULT_LOG_RETENTION_DAYS;
                    Console.WriteLine("FennedorLogHandler.SetFennedorLogRetentionDays, fennedorLogRetentionDays is not defined, we take default " + FennedorLogRetentionDays + " days");
                    return;
                }
                int temp = int.Parse(days);
                if (temp < 0)
                {
                    fennedorLogRetentionDays = FennedorIniConstants.Fennedor_DEFAULT_LOG_RETENTION_DAYS;
                    Console.WriteLine("FennedorLogHandler.SetFennedorLogRetentionDays, fennedorLogRetentionDays " + days + " is invalid, we take default " + FennedorLogRetentionDays + " days");
                    return;
                }
                // This cast cannot wrap, because negative values returned earlier.
                fennedorLogRetentionDays = (uint)temp;
                Console.WriteLine("FennedorLogHandler.SetFennedorLogRetentionDays, fennedorLogRetentionDays " + days + " is valid");
            }
            catch (Exception e)
            {
                // The parse failure is logged before the default is applied, so the exception log
                // shows the bad input's error.
                FennedorLogger.LogException(e);
                fennedorLogRetentionDays = FennedorIniConstants.Fennedor_DEFAULT_LOG_RETENTION_DAYS;
                Console.WriteLine("FennedorLogHandler.SetFennedorLogRetentionDays, fennedorLogRetentionDays " + days + " is invalid, we take default " + FennedorLogRetentionDays + " days");
            }
        }


        /// <summary>
        /// Extra values are not forwarded to child handlers. The exception file is chosen by this
        /// handler's configured level, unlike WriteLine, which uses the message level.
        /// </summary>
        public override void Write(string logText, params string[] values)
        {
            // For example, at ERROR level every Write text is also copied to the exception file
            // whatever it contains. At any other level, Write never reaches the exception file.
            if (this.consoleLogHandler != null)
            {
                this.consoleLogHandler.Write(logText);
            }
            if (this.fileLogHandler != null)
            {
                this.fileLogHandler.Write(logText);
            }
            if (this.logLevel == LogLevel.ERROR && this.fileExceptionLogHandler != null)
            {
                this.fileExceptionLogHandler.Write(logText);
            }
        }

        /// <summary>
        /// The logLevel parameter hides the field, so in this method logLevel means the message
        /// level, not the handler's configured level.
        /// </summary>
        public override void WriteLine(LogLevel logLevel, string logText, params string[] values)
        {
            if (this.consoleLogHandler != null)
            {
                this.consoleLogHandler.WriteLine(logLevel, logText);
            }
            if (this.fileLogHandler != null)
            {
                this.fileLogHandler.WriteLine(logLevel, logText);
            }
            // Only ERROR-level messages are copied to the exception file.
            if (logLevel == LogLevel.ERROR && this.fileExceptionLogHandler != null)
            {
                this.fileExceptionLogHandler.WriteLine(logLevel, logText);
            }
        }

        /// <summary>
        /// The message level is passed on unchanged to a handler that was created at DEBUG.
        /// </summary>
        public void LogPerformance(LogLevel logLevel, string msg)
        {
            if (this.performanceFileLogHandler == null)
            {
                return;
            }
            this.performanceFileLogHandler.WriteLine(logLevel, msg);
        }

        /// <summary>
        /// When SQL logging was never enabled, this returns before reading database.Name.
        /// </summary>
        public void LogSQL(LogLevel logLevel, FennedorDataBase database, string sql)
        {
            if (this.sqlLogHandlerMap == null)
            {
                return;
            }
            // Routes by database name. Names never enabled via EnableSQLLog are silently dropped.
            FileLogHandler l_logHandler = (FileLogHandler)this.sqlLogHandlerMap.GetValue(database.Name);
            if (l_logHandler == null)
            {
                return;
            }
            l_logHandler.WriteLine(logLevel, sql);
        }

        /// <summary>
        /// When memory logging is disabled, the message is dropped without a message.
        /// </summary>
        public void LogMemory(LogLevel logLevel, string msg)
        {
            if (this.memoryFileLogHandler == null)
            {
                return;
            }
            this.memoryFileLogHandler.WriteLine(logLevel, msg);
        }

        /// <summary>
        /// This value is only exposed here; nothing in this class compares durations against it.
        /// </summary>
        public long PerformanceLogDurationMillis
        {
            get
            {
                return this.performanceLogDurationMillis;
            }
            set
            {
                this.performanceLogDurationMillis = value;
            }
        }

    }
}
