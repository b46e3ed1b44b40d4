/*
 * Wraps one HttpListenerRequest so callers read its query, posted and combined parameter maps
 * through FennedorHttpUtil, and its user agent and remote endpoint straight from the request. The
 * only state is the wrapped request.
 */
using System.Net;
using Fennedor.Common.Context;
using Fennedor.Common.Util;
using Fennedor.Common.Logger;
using Fennedor.Authenticate;

namespace Fennedor.Common.Server
{
    /// <summary>
    /// Thin wrapper over HttpListenerRequest. Each map property calls FennedorHttpUtil again on
    /// every read; nothing is cached here.
    /// </summary>
    public class FennedorHttpRequest
    {
        /// <summary>
        /// Set once by the constructor; every property reads from this request.
        /// </summary>
        private HttpListenerRequest httpListenerRequest;

        public FennedorHttpRequest(HttpListenerRequest httpListenerRequest)
        {
            this.httpListenerRequest = httpListenerRequest;
        }

        public FennedorMap QueryFennedorMap {
            get {
                // Builds a new map from the URL query string on each read.
                return FennedorHttpUtil.GetQueryFennedorMap(httpListenerRequest);
            }
        }

        public FennedorMap PostFennedorMap
        {
            get
            {
                return FennedorHttpUtil.GetPostFennedorMap(httpListenerRequest);
            }
        }

        public string UserAgent
        {
            get
            {
                return httpListenerRequest.UserAgent;
            }
        }

        public IPEndPoint RemoteEndPoint
        {
            get
            {
                return httpListenerRequest.RemoteEndPoint;
            }
        }

        /// <summary>
        /// Builds the combined map through FennedorHttpUtil.GetRequestFennedorMap on each read.
        /// </summary>
        public FennedorMap RequestFennedorMap {
            get {
                return FennedorHttpUtil.GetRequestFennedorMap(httpListenerRequest);
            }
        }
    }
}
