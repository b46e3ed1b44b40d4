/*
 * Holds one error entry and formats it as pipe-separated text for FennedorUCPSSReplyMessage.
 */
using Fennedor.Common.Context;
using Fennedor.Common.Logger;
using Fennedor.Common.Util;
using System;
using System.Linq;
using System.Text;

namespace Fennedor.Message.UCP
{
    public class FennedorUCPSSError
    {
        public const String PIPE = "|";
        String code;
        String name;
        String text;

        /// <summary>
        /// The two-argument form leaves the text empty, so ToString omits the text field.
        /// </summary>
        public FennedorUCPSSError(String code, String name) : this(code, name, "")
        {
        }

        public FennedorUCPSSError(String code, String name, String text)
        {
            this.code = code;
            this.name = name;
            this.text = text;
        }

        /// <summary>
        /// Writes the code, the formatted time and the name, each followed by a pipe. It appends
        /// the text plus a pipe only when the text is non-empty, so code 5, name X and no text give
        /// "5|&lt;time&gt;|X|".
        /// </summary>
        public string ToString(DateTime dateTime)
        {
            StringBuilder buf = new StringBuilder();
            buf.Append(this.code);
            buf.Append(PIPE);
            buf.Append(DateTimeUtil.GetDateTimeAsString(dateTime));
            buf.Append(PIPE);
            buf.Append(this.name);
            buf.Append(PIPE);
            if (!StringUtil.IsEmptyOrNull(text))
            {
                buf.Append(text);
                buf.Append(PIPE);
            }
            return buf.ToString();
        }        
        
    }
}
