/*
 * Renders a UCP reply frame that lists error entries, overriding the base Render entirely instead
 * of going through RenderData. The data is a leading separator, ACK, the fixed value 080, then the
 * entries joined by pipes, each formatted with the date and time passed to the constructor. The
 * header uses the fixed transaction number 00 and the REPLY operation.
 */
using Fennedor.Common.Context;
using Fennedor.Common.Logger;
using Fennedor.Common.Util;
using Fennedor.Message.UCP;
using System;
using System.Collections.Generic;
using System.IO;

namespace Fennedor.Message.UCP
{
    public class FennedorUCPSSReplyMessage : FennedorUCPMessage
    {
        private DateTime dateTime;
        List<FennedorUCPSSError> errorList;

        public FennedorUCPSSReplyMessage(DateTime dateTime) : base()
        {
            this.dateTime = dateTime;
            this.errorList = new List<FennedorUCPSSError>();
        }

        /// <summary>
        /// Entries are rendered in the order they were added. An empty list is allowed and leaves
        /// the entry part empty.
        /// </summary>
        public void Add(FennedorUCPSSError ucpSSError)
        {
            this.errorList.Add(ucpSSError);
        }

        public override void Render(TextWriter w)
        {
            // STX goes to w before the frame is built, so an exception later in Render leaves only
            // STX on w.
            w.Write(FennedorUCP.STX);

            StringWriter fennedorWriter = new StringWriter();
            StringWriter headerWriter = new StringWriter();
            StringWriter dataWriter = new StringWriter();

            // The data starts with its own separator, which takes the place of the one the base
            // Render writes between header and data.
            dataWriter.Write(FennedorUCP.SEPARATOR);

            dataWriter.Write(FennedorUCP.ACK);
            dataWriter.Write(FennedorUCP.SEPARATOR);

            dataWriter.Write("080");
            dataWriter.Write(FennedorUCP.SEPARATOR);

            for (int c = 0; c < errorList.Count; c++)
            {
                // A pipe goes between entries. Each entry already ends in a pipe, so neighbouring
                // entries end up separated by two pipes.
                if (c > 0)
                {
                    dataWriter.Write(FennedorUCPSSError.PIPE);
                }
                FennedorUCPSSError error = errorList[c];
                dataWriter.Write(error.ToString(dateTime));
            }
            
            //
            // trn 00
            //
            string trnString = "00";
            // The transaction number is fixed rather than taken from a session, so no SetSession
            // call is needed.
            headerWriter.Write(trnString);
            headerWriter.Write(FennedorUCP.SEPARATOR);

            //
            // len - 5 bytes stdlen
            //
            String dataString = dataWriter.ToString();
            // No extra 1 is added here as in the base class. The leading separator is already
            // counted in dataString.
            int length = FennedorUCPMessage.HEADER_LENGTH + dataString.Length + FennedorUCPMessage.CHECKSUM_LENGTH;
            String lengthString = length.ToString("00000");
            headerWriter.Write(lengthString);
            headerWriter.Write(FennedorUCP.SEPARATOR);

            //
            // opr
            //
            headerWriter.Write(FennedorUCP.REPLY);
            headerWriter.Write(FennedorUCP.SEPARATOR);

            //
            // otype
            //
            headerWriter.Write(GetOType());
            headerWriter.Flush();
            string headerString = headerWriter.ToString();

            fennedorWriter.Write(headerString);

            fennedorWriter.Write(dataString);
            fennedorWriter.Write(FennedorUCP.SEPARATOR);
            fennedorWriter.Flush();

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
