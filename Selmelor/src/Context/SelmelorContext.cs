using System.IO;
using Fennedor.Common.Browser;
using Fennedor.Common.Context;
using Fennedor.Common.Parser;
using Fennedor.Common.Server;

namespace Selmelor.Context
{
    /// <summary>
    /// The program's context: the JSON config beside the INI, the HTTP server context and the
    /// window's browser.
    /// </summary>
    public class SelmelorContext : FennedorContext
    {
        public const string JSON_CONFIG_FILE = "Selmelor.json";

        private FennedorMap jsonConfigMap;

        /// <summary>
        /// The current context, made a SelmelorContext on first use, so FennedorContext.CurrentContext
        /// returns the same one.
        /// </summary>
        public static new SelmelorContext CurrentContext
        {
            get
            {
                if (!(currentContext is SelmelorContext))
                {
                    currentContext = new SelmelorContext();
                }
                return (SelmelorContext)currentContext;
            }
        }

        /// <summary>
        /// Selmelor.json beside the INI, read on first use.
        /// </summary>
        public FennedorMap JSONConfigMap
        {
            get
            {
                if (jsonConfigMap == null)
                {
                    FennedorMapJSONParser parser = new FennedorMapJSONParser();
                    using (TextReader reader = new StreamReader(FennedorConfig.GetIniPath(JSON_CONFIG_FILE)))
                    {
                        parser.Parse(reader);
                    }
                    jsonConfigMap = parser.FennedorMap;
                }
                return jsonConfigMap;
            }
        }

        public new FennedorHttpServerContext HttpServerContext
        {
            get { return httpServerContext; }
            set { httpServerContext = value; }
        }

        public FennedorWebBrowser FennedorWebBrowser { get; set; }
    }
}
