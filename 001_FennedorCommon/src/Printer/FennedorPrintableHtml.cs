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
            // A new off-screen browser is made for each call; a second Print before the first page
            // completes replaces the field, so the earlier page is not printed.
            webBrowser = new WebBrowser();
            webBrowser.DocumentText = content;
            // Printing waits for DocumentCompleted because the page loads asynchronously.
            webBrowser.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(webBrowser_DocumentCompleted);
        }

        public Factoryable Clone()
        {
            return new FennedorPrintableHtml();
        }

        void webBrowser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            webBrowser.Print();
            // Clears the field so each completed page prints once.
            webBrowser = null;
        }
    }
}
