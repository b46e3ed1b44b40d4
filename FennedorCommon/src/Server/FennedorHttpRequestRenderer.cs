using System.Net;

namespace Fennedor.Common.Server
{
	/// <summary>
	/// Holds the request of one HTTP exchange for rendering; the server makes one per request.
	/// </summary>
	public class FennedorHttpRequestRenderer
	{
		private readonly HttpListenerRequest request;

		public FennedorHttpRequestRenderer(HttpListenerRequest request)
		{
			this.request = request;
		}
	}
}
