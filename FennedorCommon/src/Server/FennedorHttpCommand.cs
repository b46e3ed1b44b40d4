/*
 * Serves one HttpListener request by choosing among a registered command, an ASP.NET page and a
 * static file under DocumentRoot. Execute first applies the application root. URLs outside it that
 * name a command or a directory or HTML page are redirected under the root, while URLs inside it
 * have the root cut off and become eligible for session handling. A URL matching a command runs
 * that command, after session handling and, for commands whose Allowed is false, authentication.
 * Otherwise the path is resolved inside DocumentRoot, with directory index files tried, and is
 * sent as a file, passed to the ASP.NET host or answered by the not-found command.
 */
using System;
using System.Text;
using System.Net;
using System.IO;
using System.Web;
using Fennedor.Common.Command;
using Fennedor.Common.Context;
using Fennedor.Common.Logger;
using Fennedor.Common.Util;
using Fennedor.Authenticate;

namespace Fennedor.Common.Server {
    /// <summary>
    /// Allowed starts as true. Execute reads Allowed on the command created for the URL, not on
    /// this instance.
    /// </summary>
    public class FennedorHttpCommand : MarshalByRefObject, ICommand, Factoryable {
        protected bool allowed;

        protected FennedorHttpServerContext serverContext;

        protected HttpListenerContext httpListenerContext;

        public FennedorHttpCommand(HttpListenerContext httpListenerContext) {
            this.allowed = true;
            this.httpListenerContext = httpListenerContext;
        }
        public bool Allowed {
            get { return this.allowed; }
            set { this.allowed = value; }
        }
        public void Execute(Object request, Object response) {
            FennedorLogger.LogDebug(() => { return "FennedorHttpCommand.Execute"; });

            HttpListenerRequest httpRequest = (HttpListenerRequest)request;
            HttpListenerResponse httpResponse = (HttpListenerResponse)response;
            string rawUrl = httpRequest.RawUrl;
            string userAgent = httpRequest.UserAgent;

            string path;
            string commandKey = null;

            // Session handling can run only when the URL lies under ApplicationRoot or no root is
            // set. A URL outside the root that is not redirected falls through with this still
            // false.
            Boolean doAuthenticate = false;
            if (!StringUtil.IsEmptyOrNull(ServerContext.ApplicationRoot)) {
                if (!StringUtil.StartsWithIgnoreCase(rawUrl, ServerContext.ApplicationRoot)) {
                    // REDIRECT
                    rawUrl = StringUtil.CutHead(rawUrl, this.serverContext.ApplicationRoot);
                    // A URL outside the root that, after CutHead, names a known command or looks
                    // like a directory or HTML page is redirected to the same path under
                    // ApplicationRoot. Other URLs outside the root are served below as usual.
                    commandKey = GetCommandKey(rawUrl);
                    if (ServerContext.CommandFactory.HasCommand(commandKey, true)) {
                        httpResponse.RedirectLocation = serverContext.ApplicationRoot + rawUrl;
                        httpResponse.Redirect(serverContext.ApplicationRoot + rawUrl);
                        return;
                    }
                    if (isDirectoryOrHtmlFile(rawUrl)) {
                        httpResponse.RedirectLocation = serverContext.ApplicationRoot + rawUrl;
                        httpResponse.Redirect(serverContext.ApplicationRoot + rawUrl);
                        return;
                    }
                }
                else {
                    doAuthenticate = true;
                    rawUrl = StringUtil.CutHead(rawUrl, this.serverContext.ApplicationRoot);
                }
            }
            else {
                doAuthenticate = true;
            }

            httpResponse.SendChunked = true;
            httpResponse.ContentEncoding = Encoding.UTF8;
            // TuneUrl turns slashes into directory separators and drops the first character. For
            // example, "/a/b.html?x=1" becomes "a\b.html" on Windows, which Path.Combine can join to
            // DocumentRoot.
            string url = TuneUrl(rawUrl).Split('?')[0];
            string fileName = Path.GetFileName(httpRequest.RawUrl);

            path = Path.Combine(ServerContext.DocumentRoot, url);
            FennedorLogger.LogDebug(() => { return "FennedorHttpCommand.Execute, path = " + path; });

            string filePath = path;
            string pageName = url;
            
            // The key is taken from rawUrl, which by now has had ApplicationRoot cut off when that
            // branch ran.
            commandKey = GetCommandKey(rawUrl);
            if (ServerContext.CommandFactory.HasCommand(commandKey)) {
                // execute command
                var command = ServerContext.CommandFactory.CreateCommand(commandKey);
                if (doAuthenticate) {
                    // Commands that report no session support skip HandleSession.
                    if (command != null && !command.IsSessionSupported()) {
                        doAuthenticate = false;
                    }
                    if (doAuthenticate) {
                        ServerContext.HandleSession(httpRequest, httpResponse);
                    }
                }
                if (command != null) {
                    // The server context records this dispatching command and the wrapped request
                    // and response before the Allowed check, so they are already set when the
                    // authenticator and the command run.
                    ServerContext.CurrentCommand = this;
                    ServerContext.CurrentCommandRequest = new FennedorHttpRequest(httpRequest);
                    ServerContext.CurrentCommandResponse = new FennedorHttpResponse(httpResponse);
                }
                // A missing authenticator, a false result and an exception from Authenticate each
                // end the request with 403 before the command runs.
                if (command != null && !command.Allowed) {
                    // check authentication
                    
                    var authenticate = ServerContext.AuthenticateFactory.CreateAuthenticate();
                    if (authenticate == null) {
                        httpResponse.StatusCode = 403;
                        return;
                    }
                    try {
                        if (!authenticate.Authenticate(command, request, response)) {
                            httpResponse.StatusCode = 403;
                            return;
                        }
                    }
                    catch (Exception e){
                        FennedorLogger.LogException(e);
                        httpResponse.StatusCode = 403;
                        return;

                    }
                }
                try {
                    // PerformanceLogable commands are timed by a PerformancePoint and by
                    // LogDuration, which is given the log handler's PerformanceLogDurationMillis.
                    // PerformancePoint.Clear runs both after success and in the catch below.
                    if (command is PerformanceLogable) {
                        httpResponse.AddHeader("Cache-Control", "no-cache");
                        PerformancePoint performancePoint = new PerformancePoint();
                        performancePoint.Begin("FennedorHttpCommand.Execute." + command.GetType().Name);
                        long startTime = DateTimeUtil.GetCurrentTimeUTCMillis();
                        command.Execute(httpRequest, httpResponse);
                        long endTime = DateTimeUtil.GetCurrentTimeUTCMillis();
                        performancePoint.End("FennedorHttpCommand.Execute." + command.GetType().Name);
                        FennedorLogger.LogDuration("FennedorHttpCommand.Execute", startTime, endTime, ((FennedorLogHandler) FennedorContext.CurrentContext.LogHandler).PerformanceLogDurationMillis);
                        PerformancePoint.Clear();
                    }
                    else {
                        httpResponse.AddHeader("Cache-Control", "no-cache");
                        command.Execute(httpRequest, httpResponse);
                    }
                }
                catch (Exception e) {
                    // Any exception from the command, including one from the timing calls, is
                    // logged and answered with 500.
                    PerformancePoint.Clear();
                    FennedorLogger.LogException(e);
                    FennedorLogger.LogError("FennedorHttpCommand.Execute, exception = " + e.ToString());
                    httpResponse.StatusCode = 500;
                    return;
                }
                return;
            }
            else if (IsInsideDocumentRoot(filePath) && !File.Exists(filePath) && Directory.Exists(filePath)) {
                // Index names are tried in DirectoryIndex order, and the first existing file wins;
                // with {"index.html", "default.aspx"} and both files present, index.html is
                // served. pageName becomes that bare name, so the .aspx check below applies to the
                // index file.
                foreach (string dirIndex in ServerContext.DirectoryIndex) {
                    string indexPath = Path.Combine(path, dirIndex);
                    if (File.Exists(indexPath)) {
                        filePath = indexPath;
                        pageName = dirIndex;
                        break;
                    }
                }
            }

            // responde with file from document root
            if (!IsInsideDocumentRoot(filePath) || !File.Exists(filePath)) {
                // send NotFoundCommand
                var command = ServerContext.CommandFactory.CreateCommand(FennedorNotFoundCommand.KEY);
                // Without a registered not-found command, the answer is a plain 404 with the path
                // logged.
                if (command != null) {
                    command.Execute(httpRequest, httpResponse);
                }
                else {
                    FennedorLogger.LogError("FennedorHttpCommand.Execute, resource not found, path = " + filePath);
                    httpResponse.StatusCode = 404;
                }
                return;
            }
            var listenerContext = serverContext.ListenerContext;
            try {
                // parts[0] is the page handed to RunAspNetRequest: either the decoded relative URL
                // without its query, or the bare index name when a directory index was chosen.
                string[] parts = pageName.Split('?');
                // .aspx pages go to the ASP.NET host only when one is configured, otherwise the page
                // is sent as a plain file. If the host throws, the answer is 500.
                if (this.serverContext.AspNet != null && parts[0].EndsWith(".aspx", true, null)) {
                    this.RunAspNetRequest(parts[0], httpRequest, httpResponse);
                    return;
                }
            }
            catch (Exception e) {
                FennedorLogger.LogError("FennedorHttpCommand.Execute, exception = " + e.ToString());
                httpResponse.StatusCode = 500;
                return;
            }
            // A static file is read whole into memory, its length is set as ContentLength64 and
            // its type is taken from GetMimeType; disposing OutputStream ends the response.
            httpResponse.StatusCode = 200;
            httpResponse.Headers["Cache-Control"] = "no-cache";
            string mimeType = ServerContext.GetMimeType(filePath);
            httpResponse.Headers[HttpResponseHeader.ContentType] = mimeType;

            byte[] fileBytes = File.ReadAllBytes(filePath);
            httpResponse.ContentLength64 = fileBytes.Length;
            using (var writer = httpResponse.OutputStream) {
                writer.Write(fileBytes, 0, fileBytes.Length);
            }
            return;
        }

        /// <summary>
        /// Compares full paths with a trailing separator on both sides, ignoring case. With
        /// DocumentRoot C:\site, C:\site\a.html becomes C:\site\a.html\ and passes, and C:\site
        /// itself passes, while C:\site2\x becomes C:\site2\x\ and fails for lack of the C:\site\
        /// prefix. An empty root means the current directory, and any exception from GetFullPath
        /// counts as outside.
        /// </summary>
        private bool IsInsideDocumentRoot(string filePath) {
            try {
                string root = ServerContext.DocumentRoot;
                string rootPath = Path.GetFullPath(StringUtil.IsEmptyOrNull(root) ? "." : root);
                string separator = Path.DirectorySeparatorChar.ToString();
                if (!rootPath.EndsWith(separator)) {
                    rootPath += separator;
                }
                string fullPath = Path.GetFullPath(filePath) + separator;
                return fullPath.StartsWith(rootPath, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception) {
                return false;
            }
        }

        /// <summary>
        /// Decides only the redirect for URLs outside the application root. An empty path or one
        /// ending in "/" counts as a directory; any other path qualifies when GetMimeType returns
        /// text/html.
        /// </summary>
        private bool isDirectoryOrHtmlFile(string path) {
            if (StringUtil.IsEmptyOrNull(path)) {
                return true;
            }
            if (path.EndsWith("/")) {
                return true;
            }
            if (ServerContext.GetMimeType(path) == "text/html") {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The copy has no listener context, shares this ServerContext and starts with Allowed
        /// true.
        /// </summary>
        public ICommand Clone() {
            FennedorHttpCommand command = new FennedorHttpCommand(null);
            command.ServerContext = this.ServerContext;
            return command;
        }

        public virtual FennedorHttpServerContext ServerContext {
            get { return serverContext; }

            set { serverContext = value; }
        }

        protected void RunAspNetRequest(string page, HttpListenerRequest httpRequest, HttpListenerResponse httpResponse) {
            StringBuilder output = new StringBuilder();
            TextWriter outputWriter = new EncodingStringWriter(output, System.Text.Encoding.UTF8);

            // Every "?" is removed, so "?a=1&b=2" becomes "a=1&b=2".
            string queryString = httpRequest.Url.Query.Replace("?","");
            byte[] buffer = null;
            string contentType = null;
            // Only POST bodies are forwarded; for other methods, buffer and contentType stay null.
            if (httpRequest.HttpMethod == "POST") {
                // A POST body is read as text in the request's ContentEncoding and encoded back the
                // same way before being handed to ProcessRequest.
                using (StreamReader sr = new StreamReader(httpRequest.InputStream, httpRequest.ContentEncoding)) {
                    string content = sr.ReadToEnd();
                    if (content != null) {
                        buffer = httpRequest.ContentEncoding.GetBytes(content);
                        contentType = httpRequest.ContentType;
                    }
                }
            }

            FennedorLogger.LogDebug(() => { return "FennedorHttpCommand.Execute, ProcessRequest before, path = " + page + ", queryString = " + queryString; });
            Encoding contentEncoding = httpResponse.ContentEncoding;
            if (contentEncoding == null) {
                contentEncoding = Encoding.UTF8;
                httpResponse.ContentEncoding = contentEncoding;
            }
            // ProcessRequest writes the whole page into output before anything reaches the
            // response, so the page is sent only after the call completes.
            this.serverContext.AspNet.ProcessRequest(page, queryString, buffer, contentType, outputWriter);

            outputWriter.Close();

            // The buffered text is written as it is; the writer below encodes it as UTF-8.
            string stringBack = output.ToString();

            Console.WriteLine(stringBack);
            // Closing the StreamWriter also closes OutputStream, which ends the response.
            StreamWriter sw = new StreamWriter(httpResponse.OutputStream, Encoding.UTF8);
            sw.Write(stringBack);
            //write html string to HttpResponse.OutputStream
            sw.Close();
            FennedorLogger.LogInfo("FennedorHttpCommand.RunAspNetRequest, ProcessRequest done for page " + page);

        }
        /// <summary>
        /// Decodes the URL, drops the query and turns backslashes into slashes; for example,
        /// "/a%20b?x=1" gives "/a b".
        /// </summary>
        private String GetCommandKey(String url) {
            url = HttpUtility.UrlDecode(url, Encoding.UTF8);
            url = url.Split('?')[0];
            return url.Replace('\\','/');
        }
        /// <summary>
        /// An empty URL stays empty; otherwise the first character is dropped, whatever it is.
        /// Decoding happens after the slash swap, so an encoded %2F stays a forward slash.
        /// </summary>
        private string TuneUrl(string url) {
            url = url.Replace('/', Path.DirectorySeparatorChar);
            url = HttpUtility.UrlDecode(url, Encoding.UTF8); 
            url = url.Length > 0 ? url.Substring(1) : url;
            return url;
        }

        Factoryable Factoryable.Clone() {
            return this.Clone();
        }

        public bool IsAbsolute() {
            return true;
        }
        public bool IsSessionSupported() {
            return true;
        }
    }

    /// <summary>
    /// StringWriter reports UTF-16 as its Encoding. This subclass reports the encoding it was given
    /// instead, so code reading outputWriter.Encoding in RunAspNetRequest's call sees UTF-8.
    /// </summary>
    public class EncodingStringWriter : StringWriter {
        private readonly Encoding _encoding;

        public EncodingStringWriter(StringBuilder builder, Encoding encoding)
            : base(builder) {
            _encoding = encoding;
        }

        public override Encoding Encoding {
            get { return _encoding; }
        }
    }
}
