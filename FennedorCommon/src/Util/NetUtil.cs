/*
 * Reserves an HTTP URL namespace for a port by running netsh with elevation.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Diagnostics;
using System.Globalization;
using Fennedor.Common.Logger;
using System.IO;

namespace Fennedor.Common.Util
{
	public class NetUtil
	{
		public static void DoNetshAddPort(string port)
		{
            ushort portNumber;
            // NumberStyles.None accepts digits only, so signs, spaces and values above 65535
            // return silently without running anything.
            if (!ushort.TryParse(port, NumberStyles.None, CultureInfo.InvariantCulture, out portNumber))
            {
                return;
            }

            ProcessStartInfo info = new ProcessStartInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "netsh.exe"));
            info.Arguments = "http add urlacl url=http://+:" + portNumber.ToString(CultureInfo.InvariantCulture) + "/ sddl=D:(A;;GX;;;S-1-1-0)";
            info.UseShellExecute = true;
            // The "runas" verb with shell execute asks for elevation, which netsh needs to change
            // URL ACLs.
            info.Verb = "runas";
       
            try
            {
                // Blocks until netsh exits. Failures such as a declined elevation prompt are
                // logged, not rethrown.
                Process.Start(info).WaitForExit();
            }
            catch (Exception e)
            {
                FennedorLogger.LogException(e);
            }
		}
	}
}
