/*
 * Starts and stops the program's services around the one shared SelmelorContext. Start initialises
 * context and log from the INI, loads settings from the user folder, builds an HTTP server context
 * from the [HttpServer] section, publishes it on the context for MainForm, starts the server and
 * then schedules the tasks listed in Selmelor.json. Stop runs the base Stop, disposes every
 * scheduled timer and then stops the server, skipping either part that Start never created.
 */
using System;
using System.IO;
using Fennedor.Authenticate;
using Fennedor.Common.Browser;
using Fennedor.Common.Command;
using Fennedor.Common.Context;
using Fennedor.Common.Logger;
using Fennedor.Common.Runner;
using Fennedor.Common.Scheduler;
using Fennedor.Common.Server;
using Fennedor.Common.Util;
using Selmelor.Context;

namespace Selmelor
{
    /// <summary>
    /// The program's parts: context and log from Selmelor.ini, the settings, the HTTP server from
    /// the INI's [HttpServer] section and the scheduled tasks of Selmelor.json.
    /// </summary>
    public class SelmelorRunner : FennedorRunner
    {
        /// <summary>
        /// Selmelor.ini beside the program, wherever the process was started from (mono-service
        /// runs from its own folder).
        /// </summary>
        public static readonly string INI_FILE = Path.Combine(Path.GetDirectoryName(new Uri(typeof(SelmelorRunner).Assembly.CodeBase).LocalPath), "Selmelor.ini");

        /// <summary>
        /// Registered as a server command in Start, beside the commands that the factory's Init
        /// provides.
        /// </summary>
        public const string BROWSER_IMAGE_PATH = "/browser/image";

        private FennedorServer httpServer;

        private ScheduledExecutor scheduledExecutor;

        public SelmelorRunner() : base("Selmelor")
        {
        }

        public override void Start()
        {
            SelmelorContext context = SelmelorContext.CurrentContext;
            FennedorContext.InitContext(INI_FILE, Name);
            FennedorLogger.LogInfo("SelmelorRunner.Start called");
            // Settings live under the user path in a folder named after the runner, so they are
            // kept apart from the INI folder.
            context.Settings = new SelmelorSettings(Path.Combine(PathUtil.GetUserPath(), Name, "Settings.json"));

            FennedorMap httpConfig = context.FennedorConfig["HttpServer"];
            FennedorHttpServerContext serverContext = new FennedorHttpServerContext();
            // Ports is a comma list defaulting to 8080. For example, "8080, 8081" splits into
            // "8080" and " 8081", so the entries keep their spaces.
            serverContext.ListPorts = StringUtil.Split(httpConfig.GetStringValueOrDefault("Ports", "8080"), ",");
            // The folder is resolved through GetIniPath, which is also how Selmelor.json is
            // located, so the default "www" is not taken from the working directory.
            serverContext.DocumentRoot = context.FennedorConfig.GetIniPath(httpConfig.GetStringValueOrDefault("DocumentRoot", "www"));
            serverContext.DirectoryIndex = StringUtil.Split(httpConfig.GetStringValueOrDefault("DirectoryIndex", "index.html"), ",");
            serverContext.HomeUrl = "http://localhost:" + serverContext.ListPorts[0].Trim();
            serverContext.CommandFactory = new FennedorCommandFactory();
            // Init runs before AddCommand, so the image command is added to the factory's own
            // commands and is not lost when they are set up.
            serverContext.CommandFactory.Init();
            serverContext.CommandFactory.AddCommand(BROWSER_IMAGE_PATH, new FennedorWebBrowserImageCommand());
            serverContext.AuthenticateFactory = new FennedorAuthenticateFactory();
            // Published on the context so that MainForm can read HomeUrl from it.
            context.HttpServerContext = serverContext;
            httpServer = FennedorHttpServer.GetCurrentServer(serverContext);
            httpServer.Init();
            httpServer.Start();

            FennedorScheduledTasks scheduledTasks = new FennedorScheduledTasks();
            // JSONConfigMap reads Selmelor.json on its first access, so a missing file throws
            // here, after the HTTP server is already running.
            scheduledTasks.Init(context.JSONConfigMap.GetFennedorMap("ScheduledTasks"));
            scheduledExecutor = new ScheduledExecutor();
            scheduledTasks.Execute(scheduledExecutor);
        }

        public override void Stop()
        {
            FennedorLogger.LogInfo("SelmelorRunner.Stop called");
            // The base Stop runs before the timers and the server are shut down.
            base.Stop();
            if (scheduledExecutor != null)
            {
                // Each value in TimerMap is cast to TimerWrapper and disposed, which stops that
                // scheduled task.
                foreach (string key in scheduledExecutor.TimerMap.GetKeyArray())
                {
                    ((TimerWrapper)scheduledExecutor.TimerMap.GetValue(key)).Dispose();
                }
            }
            // Null when Start failed before creating the server, or was never called.
            if (httpServer != null)
            {
                httpServer.Stop();
            }
        }
    }
}
