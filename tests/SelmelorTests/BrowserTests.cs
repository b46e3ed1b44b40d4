/*
 * Checks that the browser factory gives the standard WinForms browser for the key "none". It also
 * checks that a started SelmelorRunner plus MainForm put that browser's control into the window
 * and serve an SVG image over HTTP.
 */
using System.Net;
using Fennedor.Common.Browser;
using Fennedor.Common.Context;
using Selmelor;
using Selmelor.Context;
using Xunit;

namespace SelmelorTests
{
	public class BrowserTests
	{
		[Fact]
		public void FactoryGivesStandardBrowserThatNavigatesItsControl()
		{
			FennedorWebBrowser browser = new FennedorWebBrowserFactory().CreateWebBrowser("none");
			Assert.IsType<FennedorStandardWebBrowser>(browser);
			browser.PreInit("http://localhost:1/");
			Assert.IsType<System.Windows.Forms.WebBrowser>(browser.Control);
			// Mono's WebBrowser has no page engine: the call reaches the control, which stays blank.
			browser.Navigate("http://localhost:1/page.html", null);
			Assert.True(FennedorWebBrowser.IsUserAgent(browser.UserAgent));
			Assert.False(FennedorWebBrowser.IsUserAgent(null));
			browser.Destroy();
		}

		[Fact]
		public void RunningProgramServesBrowserIcon()
		{
			// Clearing the shared context makes SelmelorContext.CurrentContext build a fresh
			// SelmelorContext, so no state from earlier tests carries over.
			FennedorContext.CurrentContext = null;
			SelmelorRunner runner = new SelmelorRunner();
			runner.Start();
			try
			{
				using (MainForm form = new MainForm())
				using (WebClient client = new WebClient())
				{
					// The form's first control must be the same object that MainForm stored on the
					// context.
					Assert.Same(SelmelorContext.CurrentContext.FennedorWebBrowser.Control, form.Controls[0]);
					string icon = client.DownloadString(SelmelorContext.CurrentContext.HttpServerContext.HomeUrl + SelmelorRunner.BROWSER_IMAGE_PATH.Substring(1));
					Assert.StartsWith("image/svg+xml", client.ResponseHeaders[HttpResponseHeader.ContentType]);
					Assert.Contains("<svg", icon);
				}
			}
			finally
			{
				runner.Stop();
			}
		}
	}
}
