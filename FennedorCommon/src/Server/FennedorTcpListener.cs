/*
 * Handles an accepted TcpClient and clones to a new listener.
 */
using System.Net.Sockets;

namespace Fennedor.Common.Server
{
	public interface FennedorTcpListener
	{
		void Listen(TcpClient tcpClient);

		new FennedorTcpListener Clone();
    }
}
