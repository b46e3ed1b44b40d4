/*
 * Wraps a WinForms WebBrowser control behind the FennedorWebBrowser members. PreInit must run
 * first: it creates the control, docks it to fill its host and forwards the control's events to
 * the base class's raisers, each with the control's event arguments wrapped. PostInit then opens
 * the home page, and Destroy disposes the control. Every other member calls straight through to
 * the control.
 */
using System;
using System.Windows.Forms;

namespace Fennedor.Common.Browser
{
	/// <summary>
	/// The standard browser over WinForms' WebBrowser: each member maps to the control, and the
	/// control's navigation, title, status and history events raise the base class's events.
	/// </summary>
	public class FennedorStandardWebBrowser : FennedorWebBrowser
	{
		/// <summary>
		/// Returned by Key to name this implementation.
		/// </summary>
		public const string BROWSER_KEY = "standard";

		/// <summary>
		/// Null until PreInit, and the members below assume it is set.
		/// </summary>
		private WebBrowser webBrowser;

		public override void PreInit(string url)
		{
			HomeUrl = url;
			webBrowser = new WebBrowser();
			webBrowser.Dock = DockStyle.Fill;
			// Navigating fires before the control requests a page, so OnModifyRequest is raised
			// ahead of each request.
			webBrowser.Navigating += (sender, e) => OnModifyRequest(this, new FennedorWebBrowserEventArgs(e));
			webBrowser.Navigated += (sender, e) => OnNavigated(this, new FennedorWebBrowserEventArgs(e));
			webBrowser.DocumentCompleted += (sender, e) => OnDocumentCompleted(this, new FennedorWebBrowserEventArgs(e));
			webBrowser.CanGoBackChanged += (sender, e) => OnGoBackChanged(this, new FennedorWebBrowserEventArgs(e));
			webBrowser.CanGoForwardChanged += (sender, e) => OnGoForwardChanged(this, new FennedorWebBrowserEventArgs(e));
			webBrowser.DocumentTitleChanged += (sender, e) => OnDocumentTitleChanged(this, new FennedorWebBrowserEventArgs(e));
			webBrowser.StatusTextChanged += (sender, e) => OnStatusTextChanged(this, new FennedorWebBrowserEventArgs(e));
		}

		/// <summary>
		/// Opens the home URL.
		/// </summary>
		public override void PostInit()
		{
			GoHome();
		}

		public override void Destroy()
		{
			webBrowser.Dispose();
		}

		public override void Navigate(string urlString, string additionalHeaders)
		{
			// With a null target frame and null post data, the page opens in this control as a GET
			// request, and additionalHeaders are sent as extra header lines.
			webBrowser.Navigate(urlString, null, null, additionalHeaders);
		}

		public override void Navigate(Uri url, string additionalHeaders)
		{
			webBrowser.Navigate(url, null, null, additionalHeaders);
		}

		public override string Version { get { return webBrowser.Version.ToString(); } }
		public override Uri Url { get { return webBrowser.Url; } }
		public override string DocumentTitle { get { return webBrowser.DocumentTitle; } }
		public override string StatusText { get { return webBrowser.StatusText; } }

		public override bool CanGoBack { get { return webBrowser.CanGoBack; } }
		public override void GoBack() { webBrowser.GoBack(); }

		public override bool CanGoForward { get { return webBrowser.CanGoForward; } }
		public override void GoForward() { webBrowser.GoForward(); }

		/// <summary>
		/// Opens HomeUrl with this browser's user agent, or the control's own home page without one.
		/// </summary>
		public override void GoHome()
		{
			// Without a home URL the control opens its own configured home page, and no User-Agent
			// header is added.
			if (HomeUrl == null)
			{
				webBrowser.GoHome();
				return;
			}
			// The header is built as "User-Agent:" followed by UserAgent with nothing in between,
			// and it goes through the string overload of Navigate.
			Navigate(HomeUrl, "User-Agent:" + UserAgent);
		}

		public override void Stop() { webBrowser.Stop(); }
		public override void Refresh() { webBrowser.Refresh(); }
		public override void Print() { webBrowser.Print(); }
		public override void ShowSaveAsDialog() { webBrowser.ShowSaveAsDialog(); }
		public override void ShowPageSetupDialog() { webBrowser.ShowPageSetupDialog(); }
		public override void ShowPrintDialog() { webBrowser.ShowPrintDialog(); }
		public override void ShowPrintPreviewDialog() { webBrowser.ShowPrintPreviewDialog(); }
		public override void ShowPropertiesDialog() { webBrowser.ShowPropertiesDialog(); }

		public override string Key { get { return BROWSER_KEY; } }

		/// <summary>
		/// The docked control itself, for a form to add to its controls.
		/// </summary>
		public override Control Control { get { return webBrowser; } }
	}
}
