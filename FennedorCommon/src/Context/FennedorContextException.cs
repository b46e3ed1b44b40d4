using System;

namespace Fennedor.Common.Context
{
    [Serializable]
    public class FennedorContextException : FennedorException
    {
        public FennedorContextException()
        {
        }

        public FennedorContextException(string message) : base(message)
        {
        }

        /// <summary>
        /// Pairs the message with the failure that caused it, passing both to FennedorException.
        /// </summary>
        public FennedorContextException(string message, Exception inner) : base(message, inner)
        {
        }
    }

}
