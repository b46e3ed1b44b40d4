using System;

namespace Fennedor.Session.UCP
{
    /// <summary>
    /// State of one conversation with the centre: the transaction number counter.
    /// </summary>
    public class FennedorUCPSession
    {
        private int trn = 0;

        /// <summary>
        /// The next transaction number as two digits: "01" first, wrapping from "99" to "00".
        /// </summary>
        public string NextTRNr()
        {
            trn = (trn + 1) % 100;
            return trn.ToString("00");
        }
    }
}
