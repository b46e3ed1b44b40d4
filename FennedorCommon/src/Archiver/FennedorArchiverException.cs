/*
 * Declares a serializable exception for archiver errors that derives from FennedorException, so a
 * catch of FennedorException also catches it.
 */
using System;
using System.IO.Compression;


using Fennedor.Common;

namespace Fennedor.Common.Archiver {  // namespace begins


    //----------------------------------------
    // Public: Exceptions
    //----------------------------------------

    [Serializable]
    public  class FennedorArchiverException      : FennedorException
        {
            public  FennedorArchiverException() {}

            public  FennedorArchiverException(string message)
                : base(message) {}

            /// <summary>
            /// Passes the inner exception to the base so the underlying cause stays attached.
            /// </summary>
            public FennedorArchiverException(string message, Exception inner)
                : base(message, inner) {}
        }

  } // namespace ends
