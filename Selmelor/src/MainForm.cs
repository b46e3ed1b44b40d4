/*
 * Builds a 1024 by 768 window around the standard browser control, opened on the HTTP server's
 * home URL, and stores that browser on the shared context. HttpServerContext must already be set
 * by SelmelorRunner.Start, as Program and the tests do before creating the form.
 */
using System.Windows.Forms;
using Fennedor.Common.Browser;
using Selmelor.Context;

namespace Selmelor
{
    /// <summary>
    /// The main window: the standard browser on the HTTP server's home URL.
    /// </summary>
    public class MainForm : Form
    {
        public MainForm()
        {
            Text = "Selmelor";
            Width = 1024;
            Height = 768;
            SelmelorContext context = SelmelorContext.CurrentContext;
            FennedorWebBrowser browser = new FennedorWebBrowserFactory().CreateWebBrowser(FennedorStandardWebBrowser.BROWSER_KEY);
            browser.PreInit(context.HttpServerContext.HomeUrl);
            Controls.Add(browser.Control);
            context.FennedorWebBrowser = browser;
            // PostInit waits for the form's Load event, so it runs after PreInit and after the
            // control has joined the form.
            Load += (sender, e) => browser.PostInit();
        }
    }
}
