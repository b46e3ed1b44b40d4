/*
 * Holds the HTTP server's settings, its ASP.NET runtime proxy, per-thread request state and an
 * in-memory session table. HomeUrl, DocumentRoot, ListPorts and DirectoryIndex live in the
 * inherited map, while ApplicationRoot stays in a field. Start and Stop wrap the proxy and record
 * success in IsStarted, which FennedorHttpServer checks before shutting down. For sessions,
 * HandleSession reads the cookie into the thread-local session id, and the Session getter finds or
 * creates the matching session. HandleSession sets a cookie whenever the id changed, and
 * CleanupSessions drops sessions idle over 20 minutes. All session work locks this instance.
 */
using System;
using System.Reflection;
using System.IO;
using System.Net;
using System.Threading;
using System.Collections.Generic;
using Fennedor.Common.Context;
using Fennedor.Authenticate;
using Fennedor.Common.Logger;
using Fennedor.Common.Command;
using Fennedor.Common.Scheduler;
using Fennedor.Common.Util;
using Fennedor.Common.Validator;

namespace Fennedor.Common.Server
{
    /// <summary>
    /// One client's session: a new GUID id and a private map. Each read of SessionMap stamps
    /// lastAccess with local DateTime ticks, and GetLastAccess returns 0 until the first read.
    /// Expiry instead uses the lastAccessTimeStampMillis entry kept inside the map.
    /// </summary>
    public class FennedorHttpSession
    {
        protected FennedorMap sessionMap;
        protected string sessionId;
        protected long lastAccess;

        public FennedorHttpSession()
        {
            sessionMap = new FennedorMap();
            Guid guid = System.Guid.NewGuid();
            // Guid.ToString() gives 32 hex digits in hyphenated groups; this string is both the
            // table key and the cookie value.
            sessionId = guid.ToString();
        }
        public virtual FennedorMap SessionMap
        {
            get
            {
                lastAccess = DateTime.Now.Ticks;
                return sessionMap;
            }
        }
        public virtual string SessionId
        {
            get
            {
                return sessionId;
            }
        }
        public virtual long GetLastAccess()
        {
            return lastAccess;
        }

        public virtual void Clear()
        {
            // Empties the map but keeps the id.
            sessionMap.Clear();
        }
    }

    public class FennedorHttpServerContext : FennedorServerContext
    {
        public const string FENNEDOR_SESSION_ID_KEY = "FennedorSessionId";
        /// <summary>
        /// CleanupSessions uses its own constant, 1200000 ms, which equals these 20 minutes.
        /// </summary>
        public const int INACTIVE_SESSION_TIMEOUT_MINUTES = 20;
        protected Fennedor.Authenticate.FennedorAuthenticateFactory authenticateFactory;
        protected FennedorCommandFactory commandFactory;
        protected FennedorValidatorFactory validatorFactory;

        protected HttpListenerContext listenerContext;
        /// <summary>
        /// ThreadLocal gives each pool thread its own value, so a value set while handling one
        /// request stays on that thread until the next request handled there overwrites it.
        /// </summary>
        protected ThreadLocal<string> fennedorSessionId = new ThreadLocal<string>();
        protected FennedorAspNetRuntimeProxy aspNet;
        protected bool isStarted;
        protected ThreadLocal<ICommand> currentCommand = new ThreadLocal<ICommand>();
        protected ThreadLocal<FennedorHttpRequest> currentCommandRequest = new ThreadLocal<FennedorHttpRequest>();
        protected ThreadLocal<FennedorHttpResponse> currentCommandResponse = new ThreadLocal<FennedorHttpResponse>();

        /// <summary>
        /// Session table keyed by session id, holding FennedorHttpSession values.
        /// </summary>
        protected FennedorMap fennedorSessionMap;
        protected string applicationBase = "";
        protected string applicationRoot = "";
        /// <summary>
        /// Passed to the ASP.NET proxy in Start, together with applicationBase as the private bin
        /// path.
        /// </summary>
        protected string configFile = "web.config";

        public FennedorHttpServerContext() : base() {
            fennedorSessionId = new ThreadLocal<string>();
            currentCommand = new ThreadLocal<ICommand>();
            currentCommandRequest = new ThreadLocal<FennedorHttpRequest>();
            currentCommandResponse = new ThreadLocal<FennedorHttpResponse>();
            fennedorSessionMap = new FennedorMap();
            // Becomes true only when Start succeeds.
            isStarted = false;
        }

        /// <summary>
        /// Builds a new map on each read holding one entry: the number of sessions in the table.
        /// </summary>
        public FennedorMap UsedMemoryMap
        {
            get {
                FennedorMap usedMemoryMap = new FennedorMap();
                usedMemoryMap.SetValue("FennedorSessionMap", fennedorSessionMap.Count);
                
                return usedMemoryMap;
            }
        }
        public bool IsStarted
        {
            get
            {
                return isStarted;
            }
        }
        public override void PreInit()
        {

        }

        public override void PostInit()
        {
        }

        /// <summary>
        /// Maps DocumentRoot to virtual path / in the ASP.NET proxy. Any failure is logged and
        /// swallowed, which leaves aspNet null and IsStarted false. Callers learn of a failure only
        /// through IsStarted.
        /// </summary>
        public void Start()
        {
            try
            {
                FennedorLogger.LogTrace("FennedorHttpServerContext.Start,Physical Path = " + DocumentRoot + ", Virtual Path = /, private Bin Path = " + applicationBase + ", ConfigFile = " + configFile);
                aspNet = FennedorAspNetRuntimeProxy.Start(DocumentRoot, "/", applicationBase, configFile);
                FennedorLogger.LogTrace("FennedorHttpServerContext.Start, FennedorAspNetRuntimeProxy loaded");

                isStarted = true;
            }
            catch (Exception e)
            {
                aspNet = null;
                isStarted = false;
                FennedorLogger.LogError("FennedorHttpServerContext.Start, exception = " + e.ToString());
            }
        }

        /// <summary>
        /// When started, stops the proxy and clears the flag. If the proxy's Stop throws, aspNet is
        /// dropped but isStarted stays true.
        /// </summary>
        public void Stop()
        {
            try
            {
                FennedorLogger.LogTrace("FennedorHttpServerContext.Stop Start");
                if (!isStarted)
                {
                    FennedorLogger.LogTrace("FennedorHttpServerContext.Stop Not Started");
                    return;
                }

                FennedorLogger.LogTrace("FennedorHttpServerContext.Stop FennedorAspNet Before Stop");
                FennedorAspNetRuntimeProxy.Stop(aspNet);
                FennedorLogger.LogTrace("FennedorHttpServerContext.Stop, FennedorAspNet After Stop");
                
                isStarted = false;
            }
            catch (Exception e)
            {
                aspNet = null;
                FennedorLogger.LogError("FennedorHttpServerContext.Stop, exception = " + e.ToString());
            }
        }

        public string HomeUrl
        {
            set
            {
                string home = value + applicationRoot;
                if (!home.EndsWith("/"))
                    home = home + "/";
                fennedorMap.SetValue("HomeUrl", home);
            }

            get
            {
                return (string)fennedorMap["HomeUrl"];
            }
        }

        public string DocumentRoot
        {
            set
            {
                // Stored as returned by PathUtil.GetCleanPath, not as given.
                string newValue = PathUtil.GetCleanPath(value);
                fennedorMap.SetValue("DocumentRoot", newValue);
            }

            get
            {
                return (string)fennedorMap["DocumentRoot"];
            }
        }

        /// <summary>
        /// Kept in a field, not the map. It shapes HomeUrl and the session cookie path.
        /// </summary>
        public string ApplicationRoot
        {
            set
            {
                applicationRoot = value;
            }

            get
            {
                return applicationRoot;
            }
        }

        public string[] ListPorts
        {
            set
            {
                fennedorMap.SetValue("ListPorts", value);
            }

            get
            {
                // The stored value must be a string[]. FennedorHttpServer trims each entry into a
                // listener prefix.
                return (string[])fennedorMap["ListPorts"];
            }
        }

        public string[] DirectoryIndex
        {
            set
            {
                fennedorMap.SetValue("DirectoryIndex", value);
            }

            get
            {
                return (string[])fennedorMap["DirectoryIndex"];
            }
        }

        public string GetMimeType(string path)
        {
            return MimeType.GetMimeType(path);
        }

        /// <summary>
        /// A single field shared by all threads, unlike the thread-local slots, so it holds
        /// whatever was assigned last.
        /// </summary>
        public HttpListenerContext ListenerContext
        {
            get
            {
                return listenerContext;
            }
            set
            {
                listenerContext = value;
            }
        }

        /// <summary>
        /// Null before Start, after a failed Start, or after a failed Stop.
        /// </summary>
        public FennedorAspNetRuntimeProxy AspNet
        {
            get
            {
                return aspNet;
            }
        }

        public FennedorAuthenticateFactory AuthenticateFactory
        {
            get
            {
                return authenticateFactory;
            }
            set
            {
                authenticateFactory = value;
            }
        }

        public FennedorCommandFactory CommandFactory
        {
            get
            {
                return commandFactory;
            }
            set
            {
                commandFactory = value;
            }
        }

        public FennedorValidatorFactory ValidatorFactory
        {
            get
            {
                return validatorFactory;
            }
            set
            {
                validatorFactory = value;
            }
        }

        /// <summary>
        /// Per-thread id set by HandleSession and replaced by the Session getter when a new session
        /// is made.
        /// </summary>
        public string FennedorSessionId
        {
            get
            {
                return fennedorSessionId.Value;
            }
            set
            {
                fennedorSessionId.Value = value;
            }
        }

        public ICommand CurrentCommand
        {
            get
            {
                return currentCommand.Value;
            }
            set
            {
                currentCommand.Value = value;
            }
        }

        public FennedorHttpRequest CurrentCommandRequest
        {
            get
            {
                return currentCommandRequest.Value;
            }
            set
            {
                currentCommandRequest.Value = value;
            }
        }

        public FennedorHttpResponse CurrentCommandResponse
        {
            get
            {
                return currentCommandResponse.Value;
            }
            set
            {
                currentCommandResponse.Value = value;
            }
        }

        // sessions
        public void HandleSession(HttpListenerRequest httpRequest, HttpListenerResponse httpResponse)
        {
            // The cookie read, the session lookup or creation, and the cookie write happen under
            // one lock. The Session getter takes the same lock again on this thread, which Monitor
            // allows.
            lock (this)
            {
                Cookie fennedorSessionCookie = httpRequest.Cookies[FENNEDOR_SESSION_ID_KEY];
                string cookieSessionId = null;
                if (fennedorSessionCookie == null)
                {
                    FennedorSessionId = null;
                }
                else
                {
                    cookieSessionId = fennedorSessionCookie.Value;
                    FennedorSessionId = cookieSessionId;
                }

                // The Session getter can replace FennedorSessionId with a new id when the cookie
                // is missing or unknown.
                FennedorHttpSession session = this.Session;

                // With no cookie, the id is null, a new session is made, and a cookie is set. With
                // a known id the two match and no cookie is sent. With an unknown id the getter
                // makes a new id, so the cookie is replaced.
                if (cookieSessionId != session.SessionId)
                {
                    Cookie cookie = new Cookie(FENNEDOR_SESSION_ID_KEY, session.SessionId);
                    // An empty ApplicationRoot gives path "/"; "/app" gives "/app/".
                    cookie.Path = ApplicationRoot + "/";


                    FennedorLogger.LogInfo("FennedorHttpServer.HandleSession, set session cookie for path = " + cookie.Path + ", sessionId = " + session.SessionId);
                    
                    httpResponse.SetCookie(cookie);
                }
                FennedorLogger.LogDebug(() => {
                    return  "FennedorHttpCommand.Execute, session id = " + session.SessionId;
                });
            }
        }

        /// <summary>
        /// Removes sessions whose lastAccessTimeStampMillis is more than 1200000 ms behind the
        /// current UTC time. For example, a session stamped at T is kept at T+1200000 and removed
        /// at T+1200001. A session with no stamp counts as 0 and is removed on the first run.
        /// </summary>
        public void CleanupSessions()
        {
            lock (this)
            {
                List<string> keyList = fennedorSessionMap.GetKeyList();
                long currentTimeStamp = DateTimeUtil.GetCurrentTimeUTCMillis();
                foreach (string sessionId in keyList)
                {
                    FennedorHttpSession httpSession = (FennedorHttpSession)fennedorSessionMap.GetValue(sessionId);
                    if (httpSession != null)
                    {
                        long lastAccessTimeStampMillis = httpSession.SessionMap.GetLongValueOrDefault("lastAccessTimeStampMillis", 0);
                        const long SESSION_INACTIVE_COUNTDOWN = 1200000; // 20 minutes

                        if (currentTimeStamp - lastAccessTimeStampMillis > SESSION_INACTIVE_COUNTDOWN)
                        {
                            FennedorLogger.LogInfo("FennedorHttpServerContext.CleanupSessions, session with id " + sessionId + " removed");
                            fennedorSessionMap.Remove(sessionId);
                            // Clearing after removal leaves an empty map for any thread still
                            // holding this session object.
                            httpSession.Clear();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the live table itself; callers reading it here do not take the context lock.
        /// </summary>
        public FennedorMap SessionMap
        {
            get
            {
                return fennedorSessionMap;
            }

        }

        /// <summary>
        /// Returns the session for this thread's FennedorSessionId, creating one when there is
        /// none. Every call refreshes "lastAccessTimeStampMillis", which CleanupSessions uses for
        /// expiry.
        /// </summary>
        public FennedorHttpSession Session
        {
            get
            {
                lock (this)
                {
                    FennedorHttpSession httpSession = null;

                    // There are three cases. With no id on this thread, a new session is made. An
                    // id missing from the table, because CleanupSessions removed it or this
                    // context never issued it, gets a new session with a new id, not the cookie's.
                    // A found id has its stamps refreshed.
                    if (FennedorSessionId == null)
                    { // no cookie, we create a session
                        httpSession = new FennedorHttpSession();

                        // Stored on this thread so that HandleSession sees the new id and later
                        // calls on this thread reuse the session.
                        FennedorSessionId = httpSession.SessionId;
                        fennedorSessionMap.SetValue(FennedorSessionId, httpSession);
                        // The millisecond stamp drives CleanupSessions; the date-time entry is
                        // stored alongside it.
                        httpSession.SessionMap.SetValue("lastAccessTimeStampMillis", DateTimeUtil.GetCurrentTimeUTCMillis());
                        httpSession.SessionMap.SetValue("lastAccessTime", DateTimeUtil.GetCurrentDateTime());

                        return httpSession;
                    }

                    // cookie exists
                    httpSession = (FennedorHttpSession)fennedorSessionMap[FennedorSessionId];
                    if (httpSession == null)
                    { // but not session in table, we create a new session
                        FennedorLogger.LogDebug("FennedorHttpServer.getSession, no session for cookie session id = " + FennedorSessionId + ", we create a new one");

                        httpSession = new FennedorHttpSession();
                        FennedorSessionId = httpSession.SessionId;
                        fennedorSessionMap.SetValue(FennedorSessionId, httpSession);

                        httpSession.SessionMap.SetValue("lastAccessTimeStampMillis", DateTimeUtil.GetCurrentTimeUTCMillis());
                        httpSession.SessionMap.SetValue("lastAccessTime", DateTimeUtil.GetCurrentDateTime());

                        return httpSession;
                    }

                    // cookie exists, and session exists
                    httpSession.SessionMap.SetValue("lastAccessTimeStampMillis", DateTimeUtil.GetCurrentTimeUTCMillis());
                    httpSession.SessionMap.SetValue("lastAccessTime", DateTimeUtil.GetCurrentDateTime());

                    return httpSession;
                }
            }
        }

        /// <summary>
        /// Looks for the file in the current directory, then its parent, then the parent of that.
        /// It stops at the first successful load and returns quietly if none loads.
        /// </summary>
        protected void LoadCommonAssembly()
        {
            string commonAssemblyName = "CydaRo.dll";
            string path = Directory.GetCurrentDirectory();

            // 1st try : Current directory
            if (LoadAssembly(Path.Combine(path, commonAssemblyName)) != null)
                return;

            // 2nd try : Parent directory
            path = Directory.GetParent(path).FullName;
            if (LoadAssembly(Path.Combine(path, commonAssemblyName)) != null)
                return;

            // 3nd and last try : Parent of parent directory
            path = Directory.GetParent(path).FullName;
            if (LoadAssembly(Path.Combine(path, commonAssemblyName)) != null)
                return;
        }

        /// <summary>
        /// Any load failure, such as a missing file or an invalid image, gives null rather than an
        /// exception.
        /// </summary>
        protected Assembly LoadAssembly(string path)
        {
            try
            {
                return Assembly.LoadFrom(path);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
