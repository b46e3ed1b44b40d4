using System;

namespace Fennedor.Common.Server {
    [Serializable]
    public class FennedorTcpServerException : FennedorException {
        public FennedorTcpServerException() { }
        public FennedorTcpServerException(string message) : base(message) { }
        public FennedorTcpServerException(string message, Exception inner) : base(message, inner) { }
    }

    /// <summary>
    /// This type derives from FennedorException directly, so catching FennedorTcpServerException
    /// does not also catch it; each needs its own handler.
    /// </summary>
    [Serializable]
    public class FennedorTcpServerActiveException : FennedorException {
        public FennedorTcpServerActiveException() { }
        public FennedorTcpServerActiveException(string message) : base(message) { }
        public FennedorTcpServerActiveException(string message, Exception inner) : base(message, inner) { }
    }
}
