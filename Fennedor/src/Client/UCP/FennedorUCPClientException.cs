/*
 * Exception raised by the UCP client when a received response does not begin with STX.
 */
using Fennedor.Client.UCP;
using System;

namespace Fennedor.Client.UCP
{
    public class FennedorUCPClientException : Exception
    {
        public FennedorUCPClientException()
            : base()
        {
        }

        public FennedorUCPClientException(String message)
            : base(message)
        {
        }

    }
}
