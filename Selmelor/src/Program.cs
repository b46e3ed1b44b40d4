using System;
using System.ServiceProcess;
using System.Windows.Forms;
using Fennedor.Common.Context;
using Fennedor.Common.Logger;
using Fennedor.Common.Runner;
using Selmelor.Context;

namespace Selmelor
{
    /// <summary>
    /// The start: -service runs the parts as a service, -cleanup cleans up logs and archives, and
    /// otherwise the parts run while the main window is open.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            SelmelorRunner runner = new SelmelorRunner();
            SelmelorContext context = SelmelorContext.CurrentContext;
            FennedorContext.InitArgs(args);

            if (context.HasArg("-service"))
            {
                // The decorator becomes the current runner, which FennedorWindowsService starts and stops.
                new FennedorServiceRunnerDecorator(runner);
                ServiceBase.Run(new FennedorWindowsService());
            }
            else if (context.HasArg("-cleanup"))
            {
                FennedorContext.InitContext(SelmelorRunner.INI_FILE, runner.Name);
                FennedorLogHandler logHandler = (FennedorLogHandler)context.LogHandler;
                logHandler.Cleanup();
                logHandler.CleanupArchive();
            }
            else
            {
                runner.Start();
                try
                {
                    Application.Run(new MainForm());
                }
                finally
                {
                    runner.Stop();
                }
            }
        }
    }
}
