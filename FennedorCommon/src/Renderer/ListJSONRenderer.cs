/*
 * Writes a list as a JSON array of strings, one line per item, built from each item's ToString and
 * escaped by EncodeJSON. For example, the item x"y is written as "x\"y".
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Web;

namespace Fennedor.Common.Renderer
{
    public class ListJSONRenderer<T> :ITextRenderer
    {
        private List<T> list;

        public ListJSONRenderer(List<T> list)
        {
            this.list = list;
        }

        public void Render(TextWriter writer)
        {
            writer.Write("[\n");
            for (int i = 0; i < this.list.Count; i++)
            {
                T item = this.list[i];
                writer.Write("\"");
                // A null item throws here.
                writer.Write(EncodeJSON(item.ToString()));
                writer.Write("\"");
                // A comma goes after every item except the last; an empty list gives [ and ] with
                // two line breaks between them.
                if (i< this.list.Count-1 )
                {
                    writer.Write(",\n");
                }
            }
            writer.Write("\n]");
        }

        public override string ToString()
        {
            return null;
        }

        protected string EncodeJSON(string value)
        {
            // Backslashes are doubled first, so the backslashes added before quotes in the next
            // step are not doubled again.
            value = value.Replace("\\", "\\\\");
            value = value.Replace("\"", "\\\"");
            // Control characters such as a newline or tab are written as \uXXXX escapes.
            value = Regex.Replace(value, "[\\x00-\\x1f]", m => "\\u" + ((int)m.Value[0]).ToString("x4"));
            return value;
        }
    }
}
