/*
 * Exception raised when a UCP message cannot be rendered because its data map is missing.
 */
using System;

namespace Fennedor.Message.UCP
{
    public class FennedorUCPMessageException : Exception
    {
        public FennedorUCPMessageException()
            : base()
        {
        }

        public FennedorUCPMessageException(String message)
            : base(message)
        {
        }
    }
}
