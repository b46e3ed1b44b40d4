/*
 * Carries browser event data: an optional wrapped EventArgs, which the parameterless constructor
 * leaves null, and a FennedorMap created empty for each instance. There are only getters, so
 * handlers add data through EventMap rather than replacing it.
 */
using System;

using Fennedor.Common.Util;
using Fennedor.Common.Context;

namespace Fennedor.Common.Browser
{
    /// <summary>
    /// Fennedor Web Browser Event Arguments
    /// </summary>
    public class FennedorWebBrowserEventArgs : EventArgs
    {
        private EventArgs eventArgs;
        private FennedorMap eventMap;

        public FennedorWebBrowserEventArgs() : this(null)
        {
        }

        public FennedorWebBrowserEventArgs(EventArgs eventArgs)
        {
            this.eventArgs = eventArgs;
            this.eventMap = new FennedorMap();
        }

        public EventArgs EventArgs
        {
            get { return this.eventArgs;  }
        }

        public FennedorMap EventMap
        {
            get { return this.eventMap;  }
        }
    }
}
