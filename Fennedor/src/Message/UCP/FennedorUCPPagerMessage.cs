/*
 * Builds the data part of a UCP pager message from the ucpData map. The fields are the destination
 * number (optionally followed by a comma and the legi value), two empty fields, the message type
 * and the encoded text. A message of type 2 must pass IsValid and is then packed one hex digit per
 * character by ToNumericMsg. Any other type is rendered as alphanumeric: its text is converted to
 * the GSM character set and then to hex. Framing, length and checksum come from the base Render.
 */
using Fennedor.Common.Context;
using Fennedor.Common.Logger;
using Fennedor.Common.Util;
using Fennedor.Message.UCP;
using Fennedor.Util;
using System;
using System.IO;
using System.Text;

namespace Fennedor.Message.UCP
{
    public class FennedorUCPPagerMessage : FennedorUCPMessage
    {
        public FennedorUCPPagerMessage() : base() 
        {
        }

        public override void RenderData(TextWriter w)
        { /* http://www.im-server.com/smsc/ucp/manual54-11.htm */

            // Throws when no ucpData map is set, so the cast and lookups below always have a map.
            base.RenderData(w);

            FennedorMap dataMap = (FennedorMap)GetAttribute("ucpData");

            // The four values are cast to strings, so each must be stored as a string or be
            // absent.
            string number = (String)dataMap.GetValue("number");
            string legi = (String)dataMap.GetValue("legi");
            string message = (String)dataMap.GetValue("message");
            String styp = (String)dataMap.GetValue("styp");

            //
            // adc - 0..14 bytes
            //
            w.Write(number);
            // An empty or null legi leaves only the number in the field. Otherwise the field
            // becomes number,legi.
            if (!StringUtil.IsEmptyOrNull(legi))
            {
                w.Write(",");
                w.Write(legi);
            }
            w.Write(FennedorUCP.SEPARATOR);

            //
            // oadc - unused
            //
            w.Write(FennedorUCP.SEPARATOR);

            //
            // ac - unused
            //			
            w.Write(FennedorUCP.SEPARATOR);

            //
            // styp - 1 byte
            //
            // 2- only numeric
            // 3- alphanumeric message

            //
            // nmsg - 0..160 bytes - the pager message
            //
            switch (styp)
            {
                // Type 2 is checked before anything is encoded, so a message containing a letter
                // other than U throws instead of losing characters.
                case "2":
                    {
                        if (!IsValid(message, styp))
                        {
                            FennedorLogger.LogError("FennedorUCPPagerMessage.RenderData, only numbers, spaces, minus sign, U or [] for numeric styp 2");
                            throw new Exception("only numbers, spaces, minus sign, U or [] for numeric");
                        }
                        break;
                    }
                case FennedorUCP.STYP_ALPHANUMERIC:
                    break;
                // An unknown or null type is logged and replaced by the alphanumeric type. This
                // way the written type field always matches the encoding chosen below.
                default:
                    {
                        FennedorLogger.LogError("FennedorUCPPagerMessage.RenderData, invalid styp "+styp+" we take 3 (alphanumeric)");
                        styp = FennedorUCP.STYP_ALPHANUMERIC;
                        break;
                    }
            }
            w.Write(styp);
            w.Write(FennedorUCP.SEPARATOR);

            string encodedMessage;
            if(styp=="2")
            {
                encodedMessage = ToNumericMsg(message);
                w.Write(encodedMessage);
            }
            else
            {// styp 3, alphanumeric
                // The field carries StringUtil.ToHex of the GSM-converted text, not the raw
                // message.
                string gsmText = FennedorSmsPduUtil.ToGsmCharset(message);
                encodedMessage = StringUtil.ToHex(gsmText);
                w.Write(encodedMessage);
            }
        }
      

        /// Numeric Digit Codings (do not use unpacked)
        /// Character 	Coding
        ///  	Binary	HEX
        /// Space 	1100	C
        /// 0 	0000	0
        /// 1 	0001	1
        /// 2 	0010	2
        /// 3 	0011	3
        /// 4 	0100	4
        /// 5 	0101	5
        /// 6 	0110	6
        /// 7 	0111	7
        /// 8 	1000	8
        /// 9 	1001	9
        /// - 	1101	D
        /// U 	1011	B
        /// [ 	1110	E
        /// ] 	1111	F
        private string ToNumericMsg(string msg)
        {
            // Maps each allowed character to its nibble digit from the table above. Digits stay as
            // they are, and -, space, U, [ and ] become D, C, B, E and F, so "12-3 U" becomes
            // "12D3CB". Other characters are skipped, which is why RenderData runs IsValid first.
            StringBuilder buf = new StringBuilder();
            for (int c = 0; c < msg.Length; c++)
            {
                switch(msg[c])
                {
                    case '0':
                    case '1':
                    case '2':
                    case '3':
                    case '4':
                    case '5':
                    case '6':
                    case '7':
                    case '8':
                    case '9':
                        {
                            buf.Append(msg[c]);
                            break;
                        }
                    case '-':
                        {
                            buf.Append('D');
                            break;
                        }
                    case ' ':
                        {
                            buf.Append('C');
                            break;
                        }
                    case 'U':
                        {
                            buf.Append('B');
                            break;
                        }
                    case '[':
                        {
                            buf.Append('E');
                            break;
                        }
                    case ']':
                        {
                            buf.Append('F');
                            break;
                        }
                }
            }
            return buf.ToString();
        }

        private static bool IsValid(string msg, string styp)
        {
            // For type 2 it accepts only the characters ToNumericMsg can encode, and for the
            // alphanumeric type it accepts any character. Any other type throws, though RenderData
            // calls this only for type 2.
            if (styp == "2")
            {
                for (int c = 0; c < msg.Length; c++)
                {
                    switch (msg[c])
                    {
                        case ' ':
                        case '-':
                        case '0':
                        case '1':
                        case '2':
                        case '3':
                        case '4':
                        case '5':
                        case '6':
                        case '7':
                        case '8':
                        case '9':
                        case 'U':
                        case '[':
                        case ']':
                            continue;
                        default:
                            return false;
                    }
                }
                return true;
            }
            else if (styp == FennedorUCP.STYP_ALPHANUMERIC)
            {
                return true;// any is allowed
            }
            else
            {
                throw new Exception("FennedorUCPPagerMessage.IsValid, invalid styp " + styp + ", only 2 (numeric) or 3 (alphanumeric) allowed");
            }
        }

        public override string GetOType()
        {
            // Supplies the operation type that Render writes as the last header field.
            return FennedorUCP.OTYP_MSG;
        }
    }
}
