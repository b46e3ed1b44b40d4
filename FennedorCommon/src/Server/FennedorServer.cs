/*
 * Base server holding the context passed at construction, a Terminate flag, and one static current
 * server shared by every subclass. Init, Start and Stop are empty virtual hooks.
 * FennedorHttpServer overrides them and fills the static server through its own GetCurrentServer.
 */
using System.Security.Cryptography;
using Fennedor.Common.Logger;
using Fennedor.Common.Context;

namespace Fennedor.Common.Server
{
    public class FennedorServer
    {
        /// <summary>
        /// Static, so one slot serves every server type in the process.
        /// </summary>
        protected static FennedorServer currentServer;
        protected bool terminate;
        protected FennedorServerContext serverContext;

        // Servers, if it is not started
        public static FennedorServer GetCurrentServer(FennedorServerContext serverContext)
        {
            // Returns the stored server, or null if none is stored yet; the argument is not used.
            return currentServer;
        }

        protected FennedorServer(FennedorServerContext serverContext)
        {
            this.serverContext = serverContext;
        }

        public virtual void Init()
        {

        }
        public virtual void Start()
        {

        }
        public virtual void Stop()
        {

        }

        public virtual bool Terminate
        {
            set
            {
                terminate = value;
            }

            get
            {
                return terminate;
            }
        }

        public virtual FennedorServerContext ServerContext
        {
            get
            {
                return serverContext;
            }
        }

        /// <summary>
        /// Overload with the same name that stores the given server as the current one and then
        /// returns it.
        /// </summary>
        protected FennedorServer GetCurrentServer(FennedorServer fennedorServer)
        {
            currentServer = fennedorServer;
            return fennedorServer;
        }

    }
}
