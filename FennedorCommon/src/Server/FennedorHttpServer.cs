/*
 * Serves HTTP through HttpListener and hands each request to a thread pool. Init must run before
 * Start: it creates the listener with one prefix per configured port and creates the listener
 * thread. Start starts the listener, starting it again after registering the ports through netsh
 * when access is denied. It then starts the server context's ASP.NET proxy and finally the thread.
 * That thread loops in HandleRequests, accepting requests and giving each to the context's
 * HttpThreadPoolExecutor as a ListenerRunnable that runs a FennedorHttpCommand. Stop undoes this
 * in the order context, listener, thread.
 */
using System;
using System.Text;
using System.Net;
using System.Threading;
using System.ServiceProcess;
using System.Security.Cryptography;
using System.Web;
using Fennedor.Common.Util;
using Fennedor.Common.Context;
using Fennedor.Common.Logger;
using Fennedor.Common.Scheduler;

namespace Fennedor.Common.Server
{
    public class FennedorHttpServer : FennedorServer, IDisposable
    {
        protected HttpListener listener;
        protected HttpListenerContext listenerContext;
        protected int maxThreads;
        /// <summary>
        /// Created by Init to run HandleRequests, started by Start and joined by Stop.
        /// </summary>
        protected Thread listenerThread;

        // Servers, if it is not started
        public static new FennedorServer GetCurrentServer(FennedorServerContext serverContext)
        {
            // Hides the base method, which only returns the stored server. This one creates a
            // FennedorHttpServer when none is stored; later calls return that same instance and
            // ignore their serverContext argument.
            if (FennedorServer.currentServer == null)
            {
                FennedorServer.currentServer = new FennedorHttpServer(serverContext);
            }

            return FennedorServer.currentServer;
        }

        /// <summary>
        /// One accepted request packaged for the thread pool executor, with the shared server
        /// context. Status moves from INIT to RUNNING to STOPPED. Key is stored only for whoever
        /// runs it.
        /// </summary>
        class ListenerRunnable : IRunnable
        {
            HttpListenerContext httpListenerContext;
            FennedorHttpServerContext httpServerContext;
            object key;
            RunnableStatus runnableStatus;

            public ListenerRunnable(FennedorHttpServerContext httpServerContext, HttpListenerContext httpListenerContext)
            {
                this.httpListenerContext = httpListenerContext;
                this.httpServerContext = httpServerContext;
                this.key = null;
                this.runnableStatus = RunnableStatus.INIT;
            }

            public object Key
            {
                get
                {
                    return key;
                }
                set
                {
                    this.key = value;
                }
            }

            public RunnableStatus Status
            {
                get
                {
                    return runnableStatus;
                }
                set
                {
                    this.runnableStatus = value;
                }
            }

            // mandatory IRunnable interface
            public void Run()
            {
                // Closing the response in finally gives the client a reply even when Execute
                // throws. Close, unlike Mono's Dispose, skips a response the command has already
                // closed, so the next request on a kept-alive connection is not answered empty.
                try {
                    runnableStatus = RunnableStatus.RUNNING;
                    FennedorHttpRequestRenderer httpRequestRenderer = new FennedorHttpRequestRenderer(httpListenerContext.Request);
                    try
                    {
                        // A new command for each request; it gets the shared server context before
                        // Execute.
                        FennedorHttpCommand cmd = new FennedorHttpCommand(httpListenerContext);
                        cmd.ServerContext = httpServerContext;
                        cmd.Execute(httpListenerContext.Request, httpListenerContext.Response);
                    }
                    catch (Exception e)
                    {
                        Fennedor.Common.Logger.FennedorLogger.LogError("FennedorHttpServer.ListenerRunnable, exception " + e.ToString());
                        FennedorHttpUtil.CloseWithServerError(httpListenerContext.Response);
                    }
                }
                finally {
                    // Set here, so a failure while answering still leaves the runnable stopped.
                    runnableStatus = RunnableStatus.STOPPED;
                    httpListenerContext.Response.Close();
                }
            }
        }

        protected FennedorHttpServer(FennedorServerContext serverContext) : base(serverContext)
        {
        }

        public override void Init()
        {
            // Set to 100 on every Init, including the rebuild inside Start.
            this.maxThreads = 100;
            listener = new HttpListener();
            
            // The context must be a FennedorHttpServerContext, or this cast throws
            // InvalidCastException.
            string[] portList = ((FennedorHttpServerContext)serverContext).ListPorts;
            // A null port list stops Init. An empty array passes and adds no prefix.
            if (portList == null)
            {
                throw new FennedorException("FennedorHttpServer.Init, no listening ports found");
            }

            foreach (string port in portList)
            {
                listener.Prefixes.Add("http://+:" + port.Trim() + "/");
            }

            // Created but not started. Calling Init again replaces both the listener and this
            // thread.
            this.listenerThread = new Thread(this.HandleRequests);
        }

        public override void Start()
        {
            try
            {
                FennedorLogger.LogInfo("FennedorHttpServer.Start, Start Listener");
                try
                {
                    this.listener.Start();
                }
                catch (HttpListenerException e)
                {
                    // Error 5 is access denied. The code registers each port through netsh,
                    // closes the listener, rebuilds it with Init and tries once more; a second failure
                    // propagates.
                    if (e.ErrorCode == 5)
                    {
                        // Access is denied
                        FennedorLogger.LogWarn("FennedorHttpServer.Start, Access is denied, we try netsh");
                        // On a first Start the server context has not started yet, so Stop returns
                        // at once. The listener is closed separately below.
                        this.Stop();

                        string[] portList = ((FennedorHttpServerContext)serverContext).ListPorts;
                        if (portList == null)
                        {
                            throw new FennedorException("FennedorHttpServer.Init, no listening ports found");
                        }

                        foreach (string port in portList)
                        {
                            NetUtil.DoNetshAddPort(port);
                        }

                        this.listener.Close();
                        // Builds a fresh listener and a fresh listener thread, so the thread
                        // started below is the new one.
                        this.Init();
                        this.listener.Start();

                    }
                    else
                    {
                        // Any other listener error reaches the outer catch and is wrapped there.
                        throw e;
                    }
                }
                FennedorLogger.LogInfo("FennedorHttpServer.Start, Listener Started, Start Server Context");

                // Start Server Context
                ((FennedorHttpServerContext)serverContext).Start();

                FennedorLogger.LogInfo("FennedorHttpServer.Start, Server Context Started, Start Listener Thread");

                // Runs even if the context's ASP.NET proxy failed. The context logs that failure
                // and does not throw, leaving IsStarted false.
                this.listenerThread.Start();

                FennedorLogger.LogInfo("FennedorHttpServer.Start, Http Server is started");
            }
            catch (Exception e)
            {
                // Every startup failure reaches the caller as FennedorHttpServerException carrying
                // the full exception text.
                throw new FennedorHttpServerException(e.ToString());
            }
        }

        public override void Stop()
        {
            try
            {
                // Nothing is stopped unless the server context reports it started, and that
                // includes the listener and the thread.
                if (!((FennedorHttpServerContext)serverContext).IsStarted) {
                    return;
                }

                FennedorLogger.LogInfo("FennedorHttpServer.Stop, Stop Server Context");
                ((FennedorHttpServerContext)serverContext).Stop();

                FennedorLogger.LogInfo("FennedorHttpServer.Stop, Server Context is stopped, Stop Listener");
                // Makes IsListening false so HandleRequests leaves its loop. A GetContext call
                // that is blocked throws, and the loop's catch absorbs it because no context was
                // obtained.
                this.listener.Stop();

                FennedorLogger.LogInfo("FennedorHttpServer.Stop, Listener is stopped, wait for listener thread to terminate (join)");
                // Waits with no timeout until HandleRequests returns.
                this.listenerThread.Join();
                FennedorLogger.LogInfo("FennedorHttpServer.Start, Http Server is stopped");
            }
            catch (Exception e)
            {
                // Failures during shutdown are logged, not thrown to the caller.
                FennedorLogger.LogException(e);
            }
        }

        /** Private methods **/
        private void HandleRequests()
        {
            // Read once on the listener thread. Killed is checked only between requests, because
            // GetContext blocks.
            FennedorContext currentContext = FennedorContext.CurrentContext;
            while (listener.IsListening && !currentContext.Killed)
            {
                HttpListenerContext httpListenerContext = null;
                try {
                    // Blocks until a request arrives or the listener stops.
                    httpListenerContext = this.listener.GetContext();
                    // Defaults for every response: no chunked transfer, keep-alive on, UTF-8 body
                    // encoding. A command can still change them.
                    httpListenerContext.Response.SendChunked = false;
                    httpListenerContext.Response.KeepAlive = true;
                    httpListenerContext.Response.ContentEncoding = Encoding.UTF8;

                    if (currentContext.HttpThreadPoolExecutor == null) {
                        FennedorLogger.LogError("Fatal HttpThreadPoolExecutor is null");
                        throw new Exception("Fatal HttpThreadPoolExecutor is null");
                    }
                    // Handing off returns at once, so this thread goes back to GetContext while
                    // the pool runs the command.
                    currentContext.HttpThreadPoolExecutor.Execute(new ListenerRunnable((FennedorHttpServerContext)serverContext, httpListenerContext));
                }
                catch (Exception e)
                {
                    // A request that was accepted but not handed on is answered with 500.
                    if (httpListenerContext != null)
                    {
                        FennedorLogger.LogException(e);
                        FennedorHttpUtil.CloseWithServerError(httpListenerContext.Response);
                    }
                }          

            }
        }

        /// <summary>
        /// Releases nothing. Stop is the shutdown path.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
