/*
 * Lets a Windows Forms process attach to the console of the process that launched it through
 * kernel32, and later exits the application and releases that console.
 */
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Fennedor.Common.Context
{
	public static class FennedorConsole
	{
		//provide access to native 32-bit console application functionality
		[DllImport("kernel32.dll")]
		static extern bool AttachConsole(int dwProcessId);

		/// <summary>
		/// -1 is the Win32 value that tells AttachConsole to use the parent process's console.
		/// </summary>
		private const int ATTACH_PARENT_PROCESS = -1;

		[DllImport("kernel32.dll", SetLastError = true)]
		internal static extern bool FreeConsole();

		public static void AttachConsole()
		{
			AttachConsole(ATTACH_PARENT_PROCESS);
		}
		public static void DetachConsole()
		{
			Application.Exit();
			AttachConsole(ATTACH_PARENT_PROCESS);
			FreeConsole();
		}
	}
}
