/*
 * Connects the Windows service callbacks to the current FennedorServiceRunnerDecorator. OnStart
 * looks it up and calls RunAsync, OnStop looks it up again and calls StopService, and OnContinue
 * only logs. The service keeps no state of its own, since both start and stop go through the
 * static GetCurrentRunner.
 */
using System.ServiceProcess;
using Fennedor.Common.Logger;

namespace Fennedor.Common.Runner
{
    public class FennedorWindowsService : ServiceBase
    {
        public FennedorWindowsService()
        {

        }

        protected override void OnStart(string[] args)
        {
            FennedorLogger.LogTrace("FennedorWindowsService.OnStart called");
            // The cast throws InvalidCastException if the current runner is not a
            // FennedorServiceRunnerDecorator, so the service fails to start.
            FennedorServiceRunnerDecorator sr = (FennedorServiceRunnerDecorator)FennedorServiceRunnerDecorator.GetCurrentRunner();
            FennedorLogger.LogTrace("FennedorWindowsService.OnStart before RunAsync");                       
            sr.RunAsync();
            FennedorLogger.LogTrace("FennedorWindowsService.OnStart after RunAsync");
            FennedorLogger.LogTrace("FennedorWindowsService.OnStart done");
        }

        protected override void OnStop()
        {
            // インスタンスを取得
            FennedorLogger.LogInfo("FennedorWindowsService.OnStop called");
            // The runner is looked up again rather than kept from OnStart, so the same cast
            // failure can happen here.
            FennedorServiceRunnerDecorator sr = (FennedorServiceRunnerDecorator)FennedorServiceRunnerDecorator.GetCurrentRunner();
            sr.StopService();
        }

        protected override void OnContinue()
        {
            FennedorLogger.LogInfo("FennedorWindowsService.OnContinue called");
        }
    }
}
