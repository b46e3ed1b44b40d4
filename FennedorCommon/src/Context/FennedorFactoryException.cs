/*
 * An exception type derived from FennedorException; its constructors pass any message and inner
 * exception straight to the base class.
 */
using System;

namespace Fennedor.Common.Context
{
    [Serializable]
    public class FennedorFactoryException : FennedorException
    {
        public FennedorFactoryException() { }
        public FennedorFactoryException(string message) : base(message) { }
        public FennedorFactoryException(string message, Exception inner) : base(message, inner) { }
    }
}
