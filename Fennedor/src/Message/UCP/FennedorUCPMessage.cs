/*
 * Base for UCP messages: it builds the framed wire text from a subclass's data fields and reads
 * replies back through a parser. Render gets the data from the subclass through RenderData and the
 * operation type through GetOType. It takes a transaction number from the session set by
 * SetSession, then wraps header, data and checksum between STX and ETX. The header and data maps
 * are stored as the attributes ucpHeader and ucpData, which the reply checks and error lookups
 * read. ERROR_CODE_MAP turns numeric reply error codes into text.
 */
using Fennedor.Common.Context;
using Fennedor.Common.Logger;
using Fennedor.Common.Util;
using Fennedor.Message.UCP;
using Fennedor.Parser.UCP;
using Fennedor.Session.UCP;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Fennedor.Message.UCP
{
    public abstract class FennedorUCPMessage : FennedorMessage<Object>
    {

        /// <summary>
        /// Only the codes added in the static constructor are present. GetErrorText reports any
        /// other code as unknown.
        /// </summary>
        public static readonly Dictionary<int, String> ERROR_CODE_MAP;

        protected FennedorUCPSession ucpSession;

        protected static int HEADER_LENGTH;
        protected static int CHECKSUM_LENGTH;

        static FennedorUCPMessage()
        {// http://en.wikipedia.org/wiki/Unified_Computer_Protocol

            ERROR_CODE_MAP = new Dictionary<int, String>();

            HEADER_LENGTH = 14;// without STX, ETX and check sum
            CHECKSUM_LENGTH = 2;

            ERROR_CODE_MAP.Add(0, "OK");
            ERROR_CODE_MAP.Add(1, "Checksum Failure");
            ERROR_CODE_MAP.Add(2, "Syntax Error");
            ERROR_CODE_MAP.Add(3, "Unsupported Operation");
            ERROR_CODE_MAP.Add(4, "No Permission for Operation");
            ERROR_CODE_MAP.Add(6, "Invalid Call Number");
            ERROR_CODE_MAP.Add(7, "Authentication Failure");
            ERROR_CODE_MAP.Add(8, "Wrong Legitimation");
            ERROR_CODE_MAP.Add(24, "Message too long");
            ERROR_CODE_MAP.Add(26, "Call Number not supported for Message");
            ERROR_CODE_MAP.Add(50, "Network Problem");
            ERROR_CODE_MAP.Add(55, "System Failure");
            ERROR_CODE_MAP.Add(100, "Internal Failure");
        }

        public FennedorUCPMessage() : base()
        {
        }

        public override void Render(System.IO.TextWriter w)
        {
            StringWriter fennedorWriter = new StringWriter();
            StringWriter headerWriter = new StringWriter();
            StringWriter dataWriter = new StringWriter();

            // Data is rendered first because its length goes into the header. A subclass throws
            // here when no data map is set.
            RenderData(dataWriter);
            dataWriter.Flush();

            //
            // trn
            //
            string trnString = this.ucpSession.NextTRNr();
            // Each render asks ucpSession for a transaction number, so the session must be set
            // before rendering.
            headerWriter.Write(trnString);
            headerWriter.Write(FennedorUCP.SEPARATOR);

            //
            // len - 5 bytes stdlen
            //
            String dataString = dataWriter.ToString();
            // The length counts everything between STX and ETX: the fixed 14-character header, the
            // data, the separator after the data and the two checksum characters. For 3 characters
            // of data that is 14+3+1+2=20, written as 00020.
            int length = HEADER_LENGTH + dataString.Length + 1 + CHECKSUM_LENGTH;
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

            fennedorWriter.Write(FennedorUCP.SEPARATOR);

            //
            // data
            //
            fennedorWriter.Write(dataString);
            fennedorWriter.Write(FennedorUCP.SEPARATOR);
            fennedorWriter.Flush();

            string s = fennedorWriter.ToString();

            //
            // chk numeric - 2 bytes
            //			
            string checkSum = this.GetCheckSum(s);
            // The checksum covers the header, the data and the trailing separator, but not STX or
            // ETX.
            s = s + checkSum;

            fennedorWriter.Close();
            headerWriter.Close();
            dataWriter.Close();

            // The frame is written only once it is complete, so a failure above leaves nothing on w.
            w.Write(FennedorUCP.STX);
            w.Write(s);
            w.Write(FennedorUCP.ETX);
            w.Flush();
        }

        /**
         * @param s the string to get the checksum for (without stx, etx)
         * @return the checksum
         */
        public string GetCheckSum(string s)
        {
            // Adds the UTF-8 bytes of s into a short that may wrap, keeps only the low eight bits
            // and prints them as two upper-case hex digits. For "AB" the sum is 65+66=131, which
            // gives "83".
            short sum = 0;

            byte[] barr = Encoding.UTF8.GetBytes(s);
            for (int c = 0; c < barr.Length; c++)
            {
                sum += barr[c];
            }
            byte checkSum = (byte)sum;
            return checkSum.ToString("X2");
        }

        public override void Parse(TextReader r)
        {
            // Fills this message's attributes by handing the reader to a new parser.
            FennedorUCPParser parser = new FennedorUCPParser();
            parser.Parse(r, this);
        }

        /// <summary>
        /// To be implemented by derived classes
        /// </summary>
        public abstract String GetOType();

        /// <summary>
        /// To be implemented by derived classes
        /// </summary>
        public virtual void RenderData(TextWriter w)
        {
            // Subclass overrides call this check before reading ucpData, so rendering fails early
            // when no data map is set.
            if (GetAttribute("ucpData") == null)
            {
                throw new FennedorUCPMessageException("no data map bean");
            }
        }

        public void SetHeader(FennedorMap fennedorMap)
        {
            SetAttribute("ucpHeader", fennedorMap);
        }

        public FennedorMap GetHeader()
        {
            return (FennedorMap)GetAttribute("ucpHeader");
        }

        public void SetData(FennedorMap fennedorMap)
        {
            this.SetAttribute("ucpData", fennedorMap);
        }

        public FennedorMap GetData()
        {
            return (FennedorMap)GetAttribute("ucpData");
        }

        public void SetSession(FennedorUCPSession ucpSession)
        {
            this.ucpSession = ucpSession;
        }

        public bool IsReply()
        {
            FennedorMap header = GetHeader();
            if (header == null)
            {
                return false;
            }
            // A message counts as a reply when its header's Operation field equals the REPLY
            // constant. A missing header or field gives false.
            if (FennedorUCP.REPLY.Equals(header.GetStringValueOrDefault("Operation", null)))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public bool IsReplyAck()
        {
            if (!IsReply())
            {
                return false;
            }

            FennedorMap map = GetData();
            if (map == null)
            {
                return false;
            }

            // An acknowledgement is a reply whose data Reply field equals ACK. IsReplyNOK below
            // tests the same field for N.
            if (FennedorUCP.ACK.Equals(map.GetStringValueOrDefault("Reply", null)))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public bool IsReplyNOK()
        {
            if (!IsReply())
            {
                return false;
            }

            FennedorMap map = GetData();
            if (map == null)
            {
                return false;
            }

            if ("N".Equals(map.GetStringValueOrDefault("Reply", null)))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public static bool isAuthenticationFailure(int errorCode)
        {
            // Code 7 is the entry mapped to Authentication Failure.
            return errorCode == 0x07;
        }

        public int GetErrorCode()
        {
            try
            {
                FennedorMap map = GetData();
                if (map == null)
                {
                    return 0;
                }

                // A missing ErrorCode reads as 0, which the map lists as OK. Text that is not an
                // integer is logged and yields -1.
                string sErrorCode = map.GetStringValueOrDefault("ErrorCode", "0");
                if (sErrorCode == null)
                {
                    return 0;
                }

                return int.Parse(sErrorCode);
            }
            catch (Exception e)
            {
                FennedorLogger.LogException(e);
                return -1;
            }
        }

        public String GetErrorText()
        {
            int ec = this.GetErrorCode();
            try
            {
                // The indexer throws for a code that is not in the map. So -1 from a failed parse,
                // or an unlisted code such as 5, falls to the catch and returns Unknown Error
                // Code.
                string s = ERROR_CODE_MAP[ec];
                if (s != null)
                {
                    return s;
                }
                else
                    return "Internal Failure";
            }
            catch (Exception)
            {
                return "Unknown Error Code";
            }
        }

        public override string ToString()
        {
            // Renders the complete frame, STX and ETX included, so it also needs the session and
            // the data map to be set.
            StringWriter w = new StringWriter();
            Render(w);
            return w.ToString();
        }

    }
}
