using System;

namespace Fennedor.Common.Browser
{
    /// <summary>
    /// Fennedor Web Browser Event Handler
    /// </summary>
    public class FennedorWebBrowserEventHandler
    {
        /// <summary>
        /// Nested delegate type. The class only exists to hold this delegate.
        /// </summary>
        public delegate void EventHandler(Object sender, FennedorWebBrowserEventArgs e);

        public FennedorWebBrowserEventHandler()
        {
        }
    }
}
