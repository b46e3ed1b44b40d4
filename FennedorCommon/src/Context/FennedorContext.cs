/*
 * Holds the process-wide state in one lazily created instance: parsed command-line arguments,
 * loaded configuration, the log handler, the database context, an HTTP thread pool and the current
 * HTTP request context. InitArgs should run before InitContext or InitUnitTestContext, because
 * initialization reads the -v, -con and -cleanup flags from the argument maps that InitArgs fills.
 * Initialization loads the INI file, configures logging from its Log section, initializes the
 * databases, enables per-database SQL logs and connects only when a backend connection is
 * requested. Destroy releases the databases only for a context that finished initialization, and
 * the static exit helpers detach the console before ending the process.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;

using Fennedor.Common.Logger;
using Fennedor.Common.Parser;
using Fennedor.Common.Scheduler;
using Fennedor.Common.Server;
using Fennedor.Common.Util;

using System.IO;
using System.Windows.Forms;

namespace Fennedor.Common.Context
{
    public class FennedorContext
    {
        /// <summary>
        /// Any instance, including a derived one, can be installed through the CurrentContext
        /// setter; it has to be set before the first read, otherwise the getter creates a plain
        /// FennedorContext.
        /// </summary>
        protected static FennedorContext currentContext = null;

        protected FennedorHttpServerContext httpServerContext;

        public FennedorConfig FennedorConfig
        {
            get { return fennedorConfig; }
        }

        public LogHandler LogHandler
        {
            get { return logHandler; }
        }

        public virtual FennedorHttpServerContext HttpServerContext
        {
            get { return httpServerContext; }
        }

        public FennedorDataBaseContext DataBaseContext
        {
            get { return dataBaseContext; }
        }

        public FennedorDataBase GetDataBase(string key = null)
        {
            return dataBaseContext.GetDataBase(key);
        }

        public virtual FennedorHttpSession Session
        {
            get
            {
                // With no HTTP context there is no session, and callers get null instead of an
                // exception.
                if (httpServerContext == null)
                {
                    return null;
                }
                return httpServerContext.Session;
            }
        }

        public virtual string Search
        {
            get
            {
                // The request's search parameter is used first; the stored form value named Search
                // (capital S) replaces it only when StringUtil.IsTrimmedEmptyOrNull reports the
                // request value as empty.
                string search = "";
                FennedorHttpRequest request = HttpServerContext.CurrentCommandRequest;
                if (request != null)
                {
                    search = request.RequestFennedorMap.GetStringValueOrDefault("search", "");
                }

                FennedorMap sessionFormValues = (FennedorMap)CurrentContext.Session.SessionMap.GetValue(FennedorConstants.SESSION_FORM_VALUES);
                if ((sessionFormValues != null) && (StringUtil.IsTrimmedEmptyOrNull(search)))
                {
                    search = sessionFormValues.GetStringValueOrDefault("Search", search);
                }

                return search;
            }
        }

        /// <summary>
        /// Set by the -v argument during initialization; it forces the log level to DEBUG.
        /// </summary>
        private bool verboseMode;

        // log objects
        private LogHandler logHandler;

        // database object
        private FennedorDataBaseContext dataBaseContext;

        // multithreading http process context
        protected ThreadPoolExecutor httpThreadPoolExecutor;

        // FennedorConfig management
        private FennedorConfig fennedorConfig;

        /// context for exe arg
        private List<string> fennedorArgsList;

        /// <summary>
        /// Flag-to-value pairs from InitArgs: a flag followed by another flag maps to NO_KEY_ARG,
        /// while bare arguments are added under the NO_KEY_ARG key itself.
        /// </summary>
        private FennedorLinkedMap fennedorArgsMap;
        /// <summary>
        /// Every flag and every bare argument mapped to itself, so HasArg finds flags and
        /// positional words alike; a flag followed by an empty argument gets no entry here.
        /// </summary>
        private FennedorMap fennedorNoKeyArgsMap;

        /// <summary>
        /// Static, unlike the other state, so the IsConsole flag is shared by every context
        /// instance.
        /// </summary>
        private static bool console = false;

        /// <summary>
        /// HasFailure is true as soon as this map holds any entry; callers fill it through
        /// FailureMap.
        /// </summary>
        private FennedorMap failureMap;

        /// <summary>
        /// Set at the very end of InternalInitContext and cleared by Destroy, so Destroy does
        /// nothing unless initialization completed.
        /// </summary>
        private bool initialized;

        private bool killed;

        /// <summary>
        /// Last exception recorded by IsLastException; lastExceptionTS holds the UTC millisecond
        /// time at which its duplicate window started.
        /// </summary>
        private Exception lastException;

        private long lastExceptionTS;

        protected FennedorSettings fennedorSettings;

        /// <summary>
        /// ThreadStatic: each thread sees its own current task, and a new thread starts with null.
        /// </summary>
        [ThreadStatic]
        protected static ITask currentTask;

        public virtual FennedorSettings Settings
        {
            get { return fennedorSettings; }
            set { fennedorSettings = value; }
        }

        [DllImport("kernel32.dll", EntryPoint = "GetLastError")]
        public static extern int GetLastError();

        /// <summary>
        /// Detaches the process from its console; used by Exit and ExitImmediate.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "FreeConsole")]
        static extern bool FreeConsole();

        public ThreadPoolExecutor HttpThreadPoolExecutor
        {
            get { return httpThreadPoolExecutor; }
        }

        public static String GetExecutableDirectory()
        {
            // The executable path names a file, so its parent is the program folder; for example
            // C:\app\run.exe gives C:\app.
            var exepath = System.Windows.Forms.Application.ExecutablePath;
            return new DirectoryInfo(exepath).Parent.FullName;
        }

        public static String GetExecutablePath()
        {
            return System.Windows.Forms.Application.ExecutablePath;
        }

        // static
        public static void InitContext(String iniFileName, String id, bool connectToBackend = true, FennedorLogHandler fennedorLogHandler = null)
        {
            // The executable's folder, not the working directory, becomes the root path handed to
            // configuration loading.
            String rootPath = FennedorContext.GetExecutableDirectory();
            FennedorContext.InternalInitContext(id, rootPath, iniFileName, connectToBackend, fennedorLogHandler);
        }

        public static ITask CurrentTask
        {
            get { return currentTask; }
            set { currentTask = value; }
        }

        /// <summary>
        /// Parses args into the context's three argument collections: a flag followed by a non-flag
        /// argument takes it as its value, a flag followed by another flag is valueless, and
        /// anything else, including a flag at the very end, is positional; a leading en dash is
        /// rewritten to a hyphen. Example: -v -f a.ini run gives the list [-v, -f, a.ini, run], map
        /// entries -v=NO_KEY_ARG, -f=a.ini and NO_KEY_ARG=run, and no-key entries for -v, -f and
        /// run.
        /// </summary>
        public static void InitArgs(String[] args)
        {
            FennedorContext context = FennedorContext.CurrentContext;

            for (int i = 0; i < args.Length; i++)
            {
                StringBuilder arg = new StringBuilder(args[i]);
                if (arg.Length > 0 && arg[0] == '–') // e-dash
                {
                    arg[0] = '-';
                }
                context.fennedorArgsList.Add(arg.ToString());
                // The bound check guarantees that a next argument exists before args[i + 1] and
                // args[++i] are read.
                if (arg.Length > 0 && arg[0] == '-' && i < args.Length - 1)
                {
                    StringBuilder nextArg = new StringBuilder(args[i + 1]);
                    if (nextArg.Length > 0)
                    {
                        if (nextArg[0] == '–') // e-dash
                        {
                            nextArg[0] = '-';
                        }
                        // A following flag means the current flag carries no value, which
                        // NO_KEY_ARG marks in the map.
                        if (nextArg[0] == '-')
                        {
                            context.fennedorArgsMap.Add(arg.ToString(), "NO_KEY_ARG");
                            context.fennedorNoKeyArgsMap.SetValue(arg.ToString(), arg.ToString());
                        }
                        else
                        {
                            // ++i consumes the value, so the loop does not also treat it as an
                            // argument of its own.
                            context.fennedorArgsMap.Add(arg.ToString(), args[++i]);
                            context.fennedorArgsList.Add(args[i]);
                            context.fennedorNoKeyArgsMap.SetValue(arg.ToString(), arg.ToString());
                        }
                    }
                    else
                    {
                        // An empty next argument is still consumed as the flag's value, but the
                        // flag gets no no-key entry.
                        context.fennedorArgsMap.Add(arg.ToString(), args[++i]);
                        context.fennedorArgsList.Add(args[i]);
                    }
                }
                else
                {
                    context.fennedorArgsMap.Add("NO_KEY_ARG", arg.ToString());
                    context.fennedorNoKeyArgsMap.SetValue(arg.ToString(), arg.ToString());
                }
            }
        }

        public static void InitUnitTestContext(string iniFile, string id, bool connectToBackend = true)
        {
            // The root is two levels above the current directory: a current directory of
            // X\bin\Debug gives X, and the INI name is combined with that root.
            string binPath = Environment.CurrentDirectory;
            var binDirectory = new DirectoryInfo(binPath);
            string rootPath = binDirectory.Parent.Parent.FullName;
            string iniFileName = Path.Combine(rootPath, iniFile);
            FennedorContext.InternalInitContext(id, rootPath, iniFileName, connectToBackend, null);
        }

        public static FennedorContext CurrentContext
        {
            get
            {
                if (currentContext == null)
                {
                    // First access creates a base instance, and every later access returns the
                    // same one.
                    currentContext = new FennedorContext();
                }
                return currentContext;
            }

            set
            {
                currentContext = value;
            }
        }

        public static void DestroyContext()
        {
            FennedorContext context = FennedorContext.CurrentContext;

            context.Destroy();

        }

        public static void Exit()
        {
            try
            {
                // Posts an Enter keystroke to the active window and waits for it to be processed,
                // then detaches the console and exits with code 0; an exception at any step falls
                // back to ExitImmediate, which skips the keystroke.
                SendKeys.SendWait("{ENTER}");
                FreeConsole();
                Environment.Exit(0);
            }
            catch (Exception)
            {
                ExitImmediate();
            }
        }

        public static void ExitImmediate()
        {
            try
            {
                FreeConsole();
                Environment.Exit(0);
            }
            catch (Exception)
            {
                // Without a console to free the process still exits.
                Environment.Exit(0);
            }
        }

        public bool HasArg(String key)
        {
            // A key counts as present if either map holds a non-null value for it; after -v -f
            // a.ini, HasArg("-v") and HasArg("-f") are true but HasArg("a.ini") is false, because
            // consumed values appear only as map values.
            if (fennedorArgsMap[key] != null)
            {
                return true;
            }
            return fennedorNoKeyArgsMap[key] != null;
        }

        public String GetArg(int pos)
        {
            // Positions index the full list with flags and values included, so for -f a.ini
            // GetArg(1) is a.ini; an out-of-range position gives an empty string rather than
            // throwing.
            int i = fennedorArgsList.Count;
            if ((pos >= 0) && (pos < i))
            {
                return fennedorArgsList[pos];
            }
            return "";
        }

        public FennedorLinkedMap GetArgsMap()
        {
            // These accessors return the context's own collections, not copies, so changes made by
            // a caller affect HasArg and GetArg.
            return fennedorArgsMap;
        }

        public FennedorMap GetNoKeyArgsMap()
        {
            return fennedorNoKeyArgsMap;
        }

        public List<String> GetArgsList()
        {
            return fennedorArgsList;
        }

        public String ProgramPath
        {
            // This is the working directory, which can differ from GetExecutableDirectory when the
            // program is started from another folder.
            get { return Directory.GetCurrentDirectory(); }
        }

        protected FennedorContext()
        {
            // Starts with empty argument collections and no log handler; LogHandler stays null
            // until initialization finds a Log section, and the HTTP pool is created here with
            // DEFAULT_HTTP_MAX_THREADS (100).
            verboseMode = false;
            logHandler = null;
            dataBaseContext = new FennedorDataBaseContext();
            fennedorConfig = new FennedorConfig();
            fennedorArgsList = new List<String>();
            fennedorArgsMap = new FennedorLinkedMap();
            fennedorNoKeyArgsMap = new FennedorMap();
            failureMap = new FennedorMap();
            initialized = false;
            killed = false;
            lastException = null;
            httpThreadPoolExecutor = new ThreadPoolExecutor(FennedorConstants.DEFAULT_HTTP_MAX_THREADS);
        }

        public static bool IsConsole
        {
            get { return console; }
            set { console = value; }
        }
        public bool Killed
        {
            get { return killed; }
            set { killed = value; }
        }
        // duplicate exception could occur when doing try in while loop
        public bool IsLastException(Exception e)
        {
            // Reports whether e repeats the recorded exception, by equal message or by equal type
            // even with a different message, and records e as the new last one. A repeat counts
            // only within 10000 ms of the window start, and only a non-repeat restarts the window,
            // so a steady stream is suppressed for at most 10 s before one occurrence is reported
            // again. Example: A at 0 ms gives false, A at 4000 ms true, A at 10001 ms false and a
            // new window.
            if (e == null)
            {
                return false;
            }

            if (lastException == null)
            {
                lastException = e;
                lastExceptionTS = DateTimeUtil.GetCurrentTimeUTCMillis();
                return false;
            }

            // Older than 10 s: treat e as new and restart the window from now.
            if (DateTimeUtil.GetCurrentTimeUTCMillis() - lastExceptionTS > 10000)
            {
                lastException = e;
                lastExceptionTS = DateTimeUtil.GetCurrentTimeUTCMillis();
                return false;
            }

            string lastExceptionMessage = lastException.Message;
            string exceptionMessage = e.Message;
            bool ret = lastExceptionMessage.Equals(exceptionMessage);
            if (!ret)
            {
                Type lastExceptionType = lastException.GetType();
                Type exceptionType = e.GetType();
                if ((lastExceptionType != null) && lastExceptionType.Equals(exceptionType))
                {
                    ret = true;
                }
            }

            lastException = e;
            // Repeats leave the timestamp alone, so the window keeps measuring from its first
            // occurrence.
            if (!ret)
            {
                lastExceptionTS = DateTimeUtil.GetCurrentTimeUTCMillis();
            }

            return ret;
        }

        // duplicate exception could occur when doing try in while loop
        public bool IsLastExceptionCheck(Exception e)
        {
            // Same message-or-type comparison as IsLastException, but read-only: it neither
            // records e nor applies the 10 s window, so an old exception still matches.
            if (e == null)
            {
                return false;
            }

            if (lastException == null)
            {
                return false;
            }

            string lastExceptionMessage = lastException.Message;
            string exceptionMessage = e.Message;
            bool ret = lastExceptionMessage.Equals(exceptionMessage);
            if (!ret)
            {
                Type lastExceptionType = lastException.GetType();
                Type exceptionType = e.GetType();
                if ((lastExceptionType != null) && lastExceptionType.Equals(exceptionType))
                {
                    ret = true;
                }
            }

            return ret;
        }

        public bool HasFailure
        {
            get { return !failureMap.IsEmpty(); }
        }

        public FennedorMap FailureMap
        {
            get { return failureMap; }
        }

        public bool IsAuthenticated
        {
            get
            {
                // Reads the Authenticated flag from the session map, false when absent, and logs
                // the result at info level on every read.
                bool ret = Session.SessionMap.GetBoolValueOrDefault("Authenticated", false);
                FennedorLogger.LogInfo("FennedorContext.IsAuthenticated, ret = "+ret);
                return ret;
            }
        }

        public bool Authenticated
        {
            set
            {
                // Write-only counterpart of IsAuthenticated; it stores the flag in the same
                // session map key.
                Session.SessionMap.SetValue("Authenticated", value);
            }
        }

        public virtual void Destroy()
        {
            FennedorContext context = FennedorContext.CurrentContext;
            // Disconnects and destroys the databases only after a completed initialization, then
            // clears the flag so a second call does nothing.
            if (context.initialized)
            {
                dataBaseContext.Disconnect();
                dataBaseContext.Destroy();
                context.initialized = false;
            }
        }

        public void ConnectDatabase()
        {
            dataBaseContext.Connect();
        }

        public void DisconnectDatabase()
        {
            dataBaseContext.Disconnect();
        }

        public int GetLastSystemError()
        {
            // The runtime keeps the error of the last native call; calling GetLastError now could
            // read one that the runtime itself has overwritten since.
            return Marshal.GetLastWin32Error();
        }

        public string GetLastSystemErrorMessage(int lastErrorCode)
        {
            // Win32Exception looks up the system message text for a code such as the one returned
            // by GetLastSystemError.
            return new Win32Exception(lastErrorCode).Message;
        }

        private static void InternalInitContext(String id, String rootPath, String iniFileName, bool connectToBackend = true, FennedorLogHandler fennedorLogHandler = null)
        {
            FennedorContext context = FennedorContext.CurrentContext;

            FennedorConfig fennedorConfig = context.FennedorConfig;
            fennedorConfig.ConnectToBackend = connectToBackend;
            // ConnectToBackend is set before the file is loaded and is read again at the end to
            // decide whether to connect.
            fennedorConfig.LoadConfig(rootPath, iniFileName);
            Console.WriteLine("FennedorContext.InternalInitContext, load " + fennedorConfig.GetIniFile());

            context.verboseMode = false;

            // With -v the configured log level is replaced by DEBUG further down.
            if (context.HasArg("-v"))
            {
                context.verboseMode = true;
            }

            // Without a Log section no log handler is created, and no log or SQL log settings
            // apply.
            FennedorMap fennedorLogMap = fennedorConfig[FennedorIniConstants.Fennedor_INIFILE_SECTION_LOG];
            if (fennedorLogMap != null)
            {
                String realLogPath = (String)fennedorLogMap.GetValue("RealLogPath");

                if (!Directory.Exists(realLogPath))
                {
                    Directory.CreateDirectory(realLogPath);
                }

                // A missing LogLevel falls back to INFORMATION.
                LogLevel logLevel = (LogLevel)fennedorLogMap.GetIntValueOrDefault("LogLevel", (int)FennedorIniConstants.COMMON_LOG_LEVEL);
                // MaxLogFileSize is in KB and is multiplied by 1024 for the handler; the default
                // 16 * 1024 KB becomes 16777216 bytes.
                int logFileSize = fennedorLogMap.GetIntValueOrDefault("MaxLogFileSize", FennedorIniConstants.LOGFILE_MAXSIZE_KB);
                // A handler supplied by the caller is configured the same way as a newly created
                // one.
                if (fennedorLogHandler == null)
                {
                    context.logHandler = new FennedorLogHandler();
                }
                else
                {
                    context.logHandler = fennedorLogHandler;
                }
                // Either -con or -cleanup also sends log output to the console.
                if (context.HasArg("-con") || context.HasArg("-cleanup"))
                {
                    ((FennedorLogHandler)(context.logHandler)).EnableConsoleLog();
                }
                context.logHandler.Identity = id;
                context.logHandler.LogLevel = (context.verboseMode) ? (LogLevel.DEBUG) : (logLevel);
                ((FennedorLogHandler)(context.logHandler)).SetLogFile(realLogPath, logFileSize * 1024);
                // Fennedor log archiving to zip
                String logArchiver =  (String)fennedorLogMap.GetValue("LogArchiver");
                // Only the exact lowercase string true enables archiving; a missing value or True
                // leaves it off, and MemoryLog, PerformanceLog and SQLLog follow the same rule.
                if ("true".Equals(logArchiver))
                {
                    ((FennedorLogHandler)(context.logHandler)).FennedorLogArchiver = true;
                }
                else
                {
                    ((FennedorLogHandler)(context.logHandler)).FennedorLogArchiver = false;
                }

                string logRetentionDays = (string)fennedorLogMap.GetValue("LogRetentionDays");
                ((FennedorLogHandler)(context.logHandler)).SetFennedorLogRetentionDays(logRetentionDays);
                string logDateTime = fennedorLogMap.GetStringValueOrDefault("LogDateTime", FennedorIniConstants.Fennedor_DEFAULT_LOG_DATETIME);
                ((FennedorLogHandler)(context.logHandler)).LogDateTime = logDateTime;

                // MEMORY log fetch url path
                if ("true".Equals((String)fennedorLogMap.GetValue("MemoryLog")))
                {
                    // Log type names are the identity plus a suffix, so an id of Server gives
                    // Server_MemoryLog.
                    string memoryLogType = id + "_MemoryLog";
                    ((FennedorLogHandler)(context.logHandler)).EnableMemoryLog(memoryLogType);
                    ((FennedorLogHandler)(context.logHandler)).SetMemoryLogFile(realLogPath, logFileSize * 1024);
                }

                if ("true".Equals((string)fennedorLogMap.GetValue("PerformanceLog")))
                {
                    string performanceLogType = id + "_PerformanceLog";
                    ((FennedorLogHandler)(context.logHandler)).EnablePerformanceLog(performanceLogType);
                    ((FennedorLogHandler)(context.logHandler)).SetPerformanceLogFile(realLogPath, logFileSize * 1024);
                    // Performance point recording is switched on only together with the
                    // performance log.
                    PerformancePoint.SetOn(true);
                }

                // The default of -1 marks a missing setting; zero or negative values become
                // COMMAND_EXECUTE_DELAY_MILLIS, 5000 ms.
                long performanceLogDurationMillis = fennedorLogMap.GetIntValueOrDefault("PerformanceLogDurationMillis", -1);
                if (performanceLogDurationMillis <= 0)
                {
                    performanceLogDurationMillis = FennedorConstants.COMMAND_EXECUTE_DELAY_MILLIS;
                }
                ((FennedorLogHandler)(CurrentContext.LogHandler)).PerformanceLogDurationMillis = performanceLogDurationMillis;
            }

            // The database keys used for SQL logging exist only after this Init, which is why the
            // Log section is read a second time afterwards.
            context.dataBaseContext.Init(fennedorConfig);

            if (fennedorLogMap != null)
            {
                String realLogPath = (String)fennedorLogMap.GetValue("RealLogPath");
                int logFileSize = fennedorLogMap.GetIntValueOrDefault("MaxLogFileSize", FennedorIniConstants.LOGFILE_MAXSIZE_KB);

                // Set SQL log file
                if ("true".Equals((String)fennedorLogMap.GetValue("SQLLog")))
                {
                    // configure sql log
                    string[] databaseKeys = context.dataBaseContext.GetDataBaseKeys();
                    // One SQL log per configured database key, all written to RealLogPath with the
                    // same size limit.
                    if (databaseKeys != null)
                    {
                        foreach (string databaseKey in databaseKeys)
                        {
                            ((FennedorLogHandler)(context.logHandler)).EnableSQLLog(databaseKey, id);
                            ((FennedorLogHandler)(context.logHandler)).SetSQLLogFile(databaseKey, realLogPath, logFileSize * 1024);
                        }
                    }
                }
            }

            // connect to database
            if (fennedorConfig.ConnectToBackend)
            {
                // Without ConnectToBackend the databases are initialized but stay disconnected
                // until ConnectDatabase is called.
                context.dataBaseContext.Connect();
            }

            // Set last, so an exception anywhere earlier leaves the context uninitialized and
            // Destroy skips cleanup.
            context.initialized = true;
        }
    }
}
