/*
 * Declares a serializable exception with no state of its own; each constructor passes straight to
 * Exception.
 */
using System;

namespace Selmelor.Contents {
    [Serializable]
    public class ContentsException : Exception {
        public ContentsException() : base() {
        }
        public ContentsException(string message) : base(message) {
        }
        /// <summary>
        /// Keeps the causing exception as InnerException.
        /// </summary>
        public ContentsException(string message, Exception inner) : base(message, inner) {
        }
    }
}
