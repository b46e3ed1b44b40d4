/*
 * Builds a session-status request frame itself instead of through the base Render. The header
 * holds the fixed TRN, the computed length, the operation and the session-status type, followed by
 * an empty data field. The checksum of that text is appended before ETX. No session is read, so
 * rendering works without SetSession being called.
 */
using Fennedor.Common.Context;
using Fennedor.Common.Logger;
using Fennedor.Common.Util;
using Fennedor.Message.UCP;
using System;
using System.IO;

namespace Fennedor.Message.UCP
{
    /// <summary>
    /// Session-status request with empty data and a fixed TRN of "00"; it does not use the session
    /// counter.
    /// </summary>
    public class FennedorUCPSSMessage : FennedorUCPMessage
    {
        public FennedorUCPSSMessage() : base() 
        {
        }


        public override void Render(System.IO.TextWriter w)
        {
            // Unlike the base Render, STX goes to w before the rest of the frame is built, so an
            // exception further down leaves a partial frame on w.
            w.Write(FennedorUCP.STX);

            StringWriter fennedorWriter = new StringWriter();
            StringWriter headerWriter = new StringWriter();

            //
            // trn 00
            //
            string trnString = "00";
            headerWriter.Write(trnString);
            headerWriter.Write(FennedorUCP.SEPARATOR);

            //
            // len - 5 bytes stdlen
            //
            String dataString = "";
            // The data is empty, so the length is 14 + 0 + 1 + 2 = 17, sent as "00017".
            int length = FennedorUCPMessage.HEADER_LENGTH + dataString.Length + 1 + FennedorUCPMessage.CHECKSUM_LENGTH;
            String lengthString = length.ToString("00000");
            headerWriter.Write(lengthString);
            headerWriter.Write(FennedorUCP.SEPARATOR);

            //
            // opr
            //
            headerWriter.Write(FennedorUCP.OPERATION);
            headerWriter.Write(FennedorUCP.SEPARATOR);

            //
            // otype
            //
            headerWriter.Write(GetOType());
            headerWriter.Flush();
            string headerString = headerWriter.ToString();

            fennedorWriter.Write(headerString);

            // Even with empty data, one separator follows the type and another closes the data, so
            // two separators appear in a row.
            fennedorWriter.Write(FennedorUCP.SEPARATOR);

            //
            // data
            //
            fennedorWriter.Write(dataString);
            fennedorWriter.Write(FennedorUCP.SEPARATOR);
            fennedorWriter.Flush();

            // The checksum covers everything from the TRN through the last separator, but not STX
            // or ETX, which is what GetCheckSum expects.
            string s = fennedorWriter.ToString();

            //
            // chk numeric - 2 bytes
            //			
            string checkSum = this.GetCheckSum(s);
            s = s + checkSum;

            fennedorWriter.Close();
            headerWriter.Close();

            w.Write(s);
            w.Write(FennedorUCP.ETX);
            w.Flush();
        }


        /// <summary>
        /// Render is overridden and never calls this.
        /// </summary>
        public override void RenderData(TextWriter w)
        {
            throw new Exception("Unsupported Operation");
        }

        public override String GetOType()
        {
            return FennedorUCP.OTYP_SS;
        }
    }
}
