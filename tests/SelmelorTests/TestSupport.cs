using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Fennedor.Common.Context;
using Fennedor.Common.Runner;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SelmelorTests
{
	/// <summary>
	/// Shared test helpers: a scratch folder, a fresh context from an INI text, a free port.
	/// </summary>
	public static class TestSupport
	{
		public static string NewFolder()
		{
			string folder = Path.Combine(Path.GetTempPath(), "selmelor-tests", Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			return folder;
		}

		/// <summary>
		/// Makes a runner of that name and a new current context loaded from the INI text.
		/// </summary>
		public static FennedorContext InitContext(string runnerName, string iniText, string[] args = null)
		{
			string ini = Path.Combine(NewFolder(), "Test.ini");
			File.WriteAllText(ini, iniText);
			new FennedorRunner(runnerName);
			FennedorContext.CurrentContext = null;
			FennedorContext.InitArgs(args ?? new string[0]);
			FennedorContext.InitContext(ini, runnerName);
			return FennedorContext.CurrentContext;
		}

		public static int FreePort()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}
	}
}
