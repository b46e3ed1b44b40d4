/*
 * Checks that FennedorTcpServer accepts on IPv4 and IPv6 loopback at the same port and passes each
 * connection to a clone of the context's listener, so the answer is "clone" and not "set". It also
 * checks that Stop returns within 10 seconds and that the port refuses connections afterwards.
 */
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Fennedor.Common.Server;
using Xunit;

namespace SelmelorTests
{
	public class TcpServerTests
	{
		/// <summary>
		/// Writes whether it is the instance the caller set or a clone of it.
		/// </summary>
		class NameListener : FennedorTcpListener
		{
			/// <summary>
			/// Holds "set" on the instance given to the context and "clone" on copies, so a reply
			/// shows which instance served it.
			/// </summary>
			public string Name = "set";

			public void Listen(TcpClient tcpClient)
			{
				using (tcpClient)
				{
					byte[] bytes = Encoding.ASCII.GetBytes(Name);
					tcpClient.GetStream().Write(bytes, 0, bytes.Length);
				}
			}

			public FennedorTcpListener Clone()
			{
				return new NameListener { Name = "clone" };
			}
		}

		static string Read(IPAddress address, int port)
		{
			using (TcpClient client = new TcpClient(address.AddressFamily))
			{
				client.Connect(address, port);
				// ReadToEnd returns once Listen disposes the client, which closes the connection.
				return new StreamReader(client.GetStream()).ReadToEnd();
			}
		}

		[Fact]
		public void ServesIPv4AndIPv6ThroughClonesAndStops()
		{
			TestSupport.InitContext("TcpServerTest", "");
			int port = TestSupport.FreePort();
			FennedorTcpServerContext context = new FennedorTcpServerContext(port);
			context.Listener = new NameListener();
			FennedorTcpServer server = new FennedorTcpServer(context);
			server.Init();
			server.Start();
			Assert.Equal("clone", Read(IPAddress.Loopback, port));
			Assert.Equal("clone", Read(IPAddress.IPv6Loopback, port));
			Assert.True(Task.Run(() => server.Stop()).Wait(10000), "Stop ends the listener threads");
			Assert.Throws<SocketException>(() => Read(IPAddress.Loopback, port));
		}
	}
}
