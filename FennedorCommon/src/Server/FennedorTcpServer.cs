using System;
using System.Collections.Generic;
using System.Threading;

using System.Net;
using System.Net.Sockets;

using Fennedor.Common.Context;
using Fennedor.Common.Logger;

namespace Fennedor.Common.Server
{
	/// <summary>
	/// Serves one port on both IPv4 and IPv6 with one thread per listener. tcpListenerList and
	/// listenerThreadList are parallel lists: index i of each belongs together.
	/// </summary>
	public class FennedorTcpServer : FennedorServer,IDisposable
	{
		protected List<TcpListener> tcpListenerList;
        protected List<Thread> listenerThreadList;

        public FennedorTcpServer(FennedorTcpServerContext fennedorTcpServerContext) : base(fennedorTcpServerContext)
        {
            tcpListenerList = new List<TcpListener>();
            listenerThreadList = new List<Thread>();
        }

        /// <summary>
        /// Only creates the listeners and threads; nothing binds until Start. The two lists must be
        /// appended in the same order to keep their indexes matched.
        /// </summary>
        public override void Init()
        {
            TcpListener ipv4TcpListener = new TcpListener(IPAddress.Any, ((FennedorTcpServerContext)serverContext).Port);
            Thread ipv4ListenerThread = new Thread(this.HandleRequests);

            tcpListenerList.Add(ipv4TcpListener);
            listenerThreadList.Add(ipv4ListenerThread);

            TcpListener ipv6TcpListener = new TcpListener(IPAddress.IPv6Any, ((FennedorTcpServerContext)serverContext).Port);
            // IPv6 only, as on Windows: a dual-mode socket would take the IPv4 port too.
            ipv6TcpListener.Server.DualMode = false;
            Thread ipv6ListenerThread = new Thread(this.HandleRequests);

            tcpListenerList.Add(ipv6TcpListener);
            listenerThreadList.Add(ipv6ListenerThread);
        }

		/// <summary>
		/// Binds each listener before its thread starts, because the thread begins in
		/// AcceptTcpClient, which fails on a listener that is not started. Any failure is rethrown
		/// wrapped in a FennedorTcpServerException, and listeners started before the failure are
		/// left running.
		/// </summary>
		public override void Start()
        {
            try
            {
                FennedorLogger.LogInfo("FennedorTcpServer.Start, Start Listener");

                // The threads run while the context is started, and Stop acts only on a started one.
                ((FennedorTcpServerContext)serverContext).Start();

                try
                {
                    for (int i = 0; i < this.tcpListenerList.Count; i++)
                    {
                        TcpListener tcpListener = this.tcpListenerList[i];
                        Thread listenerThread = this.listenerThreadList[i];

                        FennedorLogger.LogInfo("FennedorTcpServer.Start, Start Listener " + tcpListener.ToString() + " and Thread");

                        tcpListener.Start();
                        listenerThread.Start(tcpListener);
                    }
                }
                catch (Exception)
                {
                    throw;
                }

                FennedorLogger.LogInfo("FennedorTcpServer.Start, Done");
            }
            catch (Exception e)
            {
                throw new FennedorTcpServerException(e.ToString(), e);
            }
        }

        /// <summary>
        /// Does nothing unless the context reports started. Stopping a listener makes a blocked
        /// AcceptTcpClient throw, which lets Join return once the thread's loop ends. A failure on
        /// one listener is logged and the loop goes on to the next.
        /// </summary>
        public override void Stop()
        {
            try
            {
                if(!((FennedorTcpServerContext)this.serverContext).IsStarted)
                {
                    return;
                }

                FennedorLogger.LogInfo("FennedorTcpServer.Stop, Stop Server Context");
                ((FennedorTcpServerContext)this.serverContext).Stop();
                FennedorLogger.LogInfo("FennedorTcpServer.Stop, Server Context is stopped, Stop Listener");

                for (int i = 0; i < this.tcpListenerList.Count; i++)
                {
                    try
                    {
                        TcpListener tcpListener = this.tcpListenerList[i];
                        Thread listenerThread = this.listenerThreadList[i];

                        FennedorLogger.LogInfo("FennedorTcpServer.Stop, Stop Listener " + tcpListener.ToString());

                        // Must come before Join. Otherwise the thread stays blocked in
                        // AcceptTcpClient and Join waits forever.
                        tcpListener.Stop();

                        FennedorLogger.LogInfo("FennedorTcpServer.Stop, Wait for Listener Thread");

                        listenerThread.Join();

                        FennedorLogger.LogInfo("FennedorTcpServer.Stop, Listener " + tcpListener.ToString() + " has been stopped");
                    }
                    catch (Exception e)
                    {
                        FennedorLogger.LogException(e);
                    }
                }
            }
            catch (Exception e)
            {
                FennedorLogger.LogException(e);
            }
        }

        public FennedorTcpServer(FennedorServerContext serverContext) : base(serverContext)
        {
            tcpListenerList = new List<TcpListener>();
            listenerThreadList = new List<Thread>();
        }

        /// <summary>
        /// Runs on a listener thread; obj is the TcpListener that Start passes in. Connections are
        /// handled one at a time: the next accept waits until Listen returns. Exceptions are logged
        /// and the loop keeps going; it ends when the context is killed or the server context is
        /// stopped.
        /// </summary>
        private void HandleRequests(object obj)
        {
            TcpListener listener = (TcpListener)obj;
            FennedorContext currentContext = FennedorContext.CurrentContext;

            while (!currentContext.Killed && ((FennedorTcpServerContext)this.serverContext).IsStarted)
            {
                try
                {
                    TcpClient tcpClient = listener.AcceptTcpClient();
                    // Fetched on every connection because the context's Listener getter returns a
                    // clone, which gives each client its own handler instance.
                    FennedorTcpListener tcpListener = ((FennedorTcpServerContext)this.serverContext).Listener;

                    FennedorLogger.LogDebug(() => "FennedorTcpServer.HandleRequests, listen tcpClient start");

                    tcpListener.Listen(tcpClient);

                    FennedorLogger.LogDebug(() => "FennedorTcpServer.HandleRequests, listen tcpClient end");
                }
                catch (Exception e)
                {
                    FennedorLogger.LogException(e);
                }
            }
        }

        public void Dispose()
        {
        }
	}
}
