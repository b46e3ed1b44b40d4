using System;
using System.Net;
using System.Threading;
using System.ServiceProcess;
using System.Security.Cryptography;
using System.Web;

namespace Fennedor.Common.Server
{
    /// <summary>
    /// Runs a single request on its own new thread, outside the pool used by FennedorHttpServer.
    /// </summary>
    public class FennedorAsyncHttpCommand
    {
        private FennedorHttpServerContext serverContext;
        private HttpListener listener;
        private HttpListenerContext listenerContext;

        public FennedorAsyncHttpCommand(FennedorHttpServerContext serverContext, HttpListener listener, HttpListenerContext listenerContext)
        {
            this.serverContext = serverContext;
            this.listener = listener;
            this.listenerContext = listenerContext;
        }

        public void Start()
        {
            // One thread per request; nothing caps how many run at once.
            Thread thread = new Thread(Run);
            thread.Start();
        }

        public void Run()
        {
            try
            {
                Console.WriteLine("{0} {1}", listenerContext.Request.HttpMethod, listenerContext.Request.RawUrl);

                FennedorHttpCommand cmd = new FennedorHttpCommand(listenerContext);
                cmd.ServerContext = serverContext;
                cmd.Execute(listenerContext.Request, listenerContext.Response);
                // The response is closed on both paths, so the client always gets a reply, with
                // 500 after a failure, or is cut off when the failure came after the reply began.
                listenerContext.Response.Close();
            }
            catch (Exception e)
            {
                Fennedor.Common.Logger.FennedorLogger.LogError("FennedorHttpServer.ListenerCallback, exception " + e.ToString());
                Fennedor.Common.Util.FennedorHttpUtil.CloseWithServerError(listenerContext.Response);
            }
        }
    }
}
