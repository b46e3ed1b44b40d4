/*
 * Prints HTML text through an off-screen WebBrowser. Print loads the content, and once the page
 * has loaded, the completed handler prints and disposes that browser. Clone returns a fresh,
 * unconfigured instance.
 */
using System.Drawing.Printing;
using System.Windows.Forms;
using Fennedor.Common.Context;

namespace Fennedor.Common.Printer
{
    public class FennedorPrintableHtml : Printable, Factoryable
    {
        WebBrowser webBrowser;

        public FennedorPrintableHtml()
        {
        }

        public void Print(string content)
        {
            // A new off-screen browser is made for each call; each one prints its own page when it
            // completes.
            webBrowser = new WebBrowser();
            webBrowser.DocumentText = content;
            webBrowser.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(webBrowser_DocumentCompleted);
        }

        public Factoryable Clone()
        {
            return new FennedorPrintableHtml();
        }

        /// <summary>
        /// The sender is used rather than the field because a later Print call may already have
        /// replaced the field with a newer browser.
        /// </summary>
        void webBrowser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            ((WebBrowser)sender).Print();
            ((WebBrowser)sender).Dispose();
            webBrowser = null;
        }
    }
}
