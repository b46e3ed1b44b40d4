/*
 * Keeps the HttpListenerResponse passed to its constructor in a private field.
 */
using System.Net;

namespace Fennedor.Common.Server
{
    public class FennedorHttpResponse
    {
        private HttpListenerResponse httpListenerResponse;

        public FennedorHttpResponse(HttpListenerResponse httpListenerResponse)
        {
            this.httpListenerResponse = httpListenerResponse;
        }
    }
}
