using System;

using Fennedor.Common.Logger;

namespace Fennedor.Common.Server
{
	/// <summary>
	/// Holds the port, the connection handler and the started flag that the TCP server consults.
	/// isStarted starts false.
	/// </summary>
	public class FennedorTcpServerContext : FennedorServerContext
	{
		protected bool isStarted;
        protected int port;
        private FennedorTcpListener fennedorTcpListener;

        public FennedorTcpServerContext(int port)
        {
            this.isStarted = false;
            this.port = port;
        }

        public int Port
        {
            get
            {
                return this.port;
            }
        }

        /// <summary>
        /// The getter clones the stored handler on every read. Reading it before a value is set
        /// throws NullReferenceException.
        /// </summary>
        public FennedorTcpListener Listener
        {
            get
            {
                return fennedorTcpListener.Clone();
            }
            set
            {
                fennedorTcpListener = value;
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
		/// Only sets the flag. It does not open any sockets, but FennedorTcpServer.Stop does
		/// nothing until this has been called.
		/// </summary>
		public void Start()
        {
            try
            {
                this.isStarted = true;
            }
            catch (Exception e)
            {
                this.isStarted = false;
                FennedorLogger.LogError("FennedorTcpServerContext.Start, exception = " + e.ToString());
            }
        }

        /// <summary>
        /// Idempotent: when the context is not started it returns without logging anything.
        /// </summary>
        public void Stop()
        {
            try
            {
                if(!this.isStarted)
                {
                    return;
                }

                FennedorLogger.LogInfo("FennedorTcpServerContext.Stop");

                this.isStarted = false;
            }
            catch (Exception e)
            {
                FennedorLogger.LogError("FennedorTcpServerContext.Stop, exception = " + e.ToString());
            }
        }
	}
}
