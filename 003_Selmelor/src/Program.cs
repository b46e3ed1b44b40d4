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
            FennedorContext.CurrentContext = SelmelorContext.CurrentContext;
            FennedorContext.InitArgs(args);
            SelmelorContext context = SelmelorContext.CurrentContext;

            if (context.HasArg("-service"))
            {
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
