using System;
using System.Text;

namespace Fennedor.Util
{
    /// <summary>
    /// Text conversions for SMS and pager messages.
    /// </summary>
    public static class FennedorSmsPduUtil
    {
        /// <summary>
        /// The GSM 03.38 default alphabet; a character's index is its code (0x1B is the escape).
        /// </summary>
        private const string GSM_ALPHABET =
            "@£$¥èéùìòÇ\nØø\rÅåΔ_ΦΓΛΩΠΨΣΘΞ\u001BÆæßÉ !\"#¤%&'()*+,-./0123456789:;<=>?" +
            "¡ABCDEFGHIJKLMNOPQRSTUVWXYZÄÖÑÜ§¿abcdefghijklmnopqrstuvwxyzäöñüà";

        /// <summary>
        /// Characters of the extension table, each sent as the escape 0x1B followed by its code.
        /// </summary>
        private const string GSM_EXTENSION = "^{}\\[~]|€";
        private const string GSM_EXTENSION_CODES = "\u0014\u0028\u0029\u002F\u003C\u003D\u003E\u0040\u0065";

        /// <summary>
        /// Each character as its GSM default-alphabet code (one char per code); extension
        /// characters take two codes, characters outside both tables become '?'.
        /// </summary>
        public static string ToGsmCharset(string text)
        {
            StringBuilder buf = new StringBuilder();
            foreach (char c in text)
            {
                int index = GSM_EXTENSION.IndexOf(c);
                if (index >= 0)
                {
                    buf.Append('\u001B');
                    buf.Append(GSM_EXTENSION_CODES[index]);
                    continue;
                }
                index = GSM_ALPHABET.IndexOf(c);
                buf.Append(index >= 0 ? (char)index : '?');
            }
            return buf.ToString();
        }
    }
}
