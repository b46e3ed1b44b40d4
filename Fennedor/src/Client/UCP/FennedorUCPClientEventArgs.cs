/*
 * Event data that carries one text message, fixed when constructed.
 */
using System;

namespace Fennedor.Client.UCP
{
    public class FennedorUCPClientEventArgs : EventArgs
    {
        private string message;

        public FennedorUCPClientEventArgs(string message)
        {
            this.message = message;
        }

        /// <summary>
        /// Read-only, with no null check, so handlers get exactly what was passed in.
        /// </summary>
        public string Message
        {
            get { return this.message; }
        }
    }
}
