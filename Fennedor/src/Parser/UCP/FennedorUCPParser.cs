/*
 * Splits the characters between STX and ETX on '/', puts the first four fields into the header map
 * and the rest into the data map, then stores both maps on the message. For a reply, the first
 * data field becomes Reply, and the next becomes ErrorCode when Reply is "N". The last field is
 * always the checksum, and the fields between are joined back into Message.
 */
using Fennedor.Common.Context;
using Fennedor.Message.UCP;
using System;
using System.IO;
using System.Text;

namespace Fennedor.Parser.UCP
{
    /// <summary>
    /// Reads one STX ... ETX frame into a message's header map (TRN, Length, Operation, OType)
    /// and data map (Reply and ErrorCode for replies, Message, CheckSum).
    /// </summary>
    public class FennedorUCPParser
    {
        public void Parse(TextReader r, FennedorUCPMessage message)
        {
            if (r.Read() != FennedorUCP.STX)
            {
                throw new FennedorUCPMessageException("no STX found");
            }
            StringBuilder buf = new StringBuilder();
            int c;
            // Read returns -1 at the end of the reader, which never equals ETX, so the check
            // inside the loop is what stops it.
            while ((c = r.Read()) != FennedorUCP.ETX)
            {
                if (c < 0)
                {
                    throw new FennedorUCPMessageException("no ETX found");
                }
                buf.Append((char)c);
            }

            // TRN, length, operation, type, the data fields and the checksum.
            string[] fields = buf.ToString().Split(FennedorUCP.SEPARATOR);
            if (fields.Length < 5)
            {
                throw new FennedorUCPMessageException("not a UCP frame: " + buf);
            }

            FennedorMap header = new FennedorMap();
            header.SetValue("TRN", fields[0]);
            header.SetValue("Length", fields[1]);
            header.SetValue("Operation", fields[2]);
            header.SetValue("OType", fields[3]);

            FennedorMap data = new FennedorMap();
            // Example: "02/00022/R/01/N/02/xx/AB" gives Reply "N", ErrorCode "02", Message "xx"
            // and CheckSum "AB". The first < last guards keep the checksum from being taken as
            // Reply or ErrorCode.
            int first = 4;
            int last = fields.Length - 1;
            if (FennedorUCP.REPLY.Equals(fields[2]) && first < last)
            {
                data.SetValue("Reply", fields[first]);
                first++;
                if ("N".Equals(fields[first - 1]) && first < last)
                {
                    data.SetValue("ErrorCode", fields[first]);
                    first++;
                }
            }
            // Joining with '/' puts back separators that were inside the message data. When no
            // fields are left the count is 0 and Message is empty.
            data.SetValue("Message", String.Join(FennedorUCP.SEPARATOR.ToString(), fields, first, last - first));
            data.SetValue("CheckSum", fields[last]);

            message.SetHeader(header);
            message.SetData(data);
        }
    }
}
