/*
 * Writes a FennedorMap to a TextWriter as JSON-like text, putting a "<key>Hash" entry with the
 * value's hash code in front of every entry. Render starts RenderFennedorMap at an empty indent.
 * Each value is then dispatched by its exact runtime type: map lists, string lists and object
 * lists are written as bracketed arrays, nested maps recurse, and anything else becomes a quoted
 * string. RenderFennedorMap and RenderObjectList call each other for nested structures, and
 * indentation grows with depth. The newLine flag, fixed at construction, controls line breaks, and
 * EncodeJSON escapes every key and scalar text.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows.Forms;

using Fennedor.Common.Context;

namespace Fennedor.Common.Renderer
{
    /// <summary>
    /// Writes a FennedorMap as JSON-like text and puts an extra "&lt;key&gt;Hash" entry before every
    /// entry. Nested maps, string lists and object lists are handled by recursion.
    /// </summary>
    public class FennedorMapJSONWithHashRenderer : ITextRenderer
    {
        /// <summary>
        /// Map written by Render; it is set only in the constructor, and a null here makes Render
        /// throw RendererException.
        /// </summary>
        private FennedorMap fennedorMap;
        /// <summary>
        /// When true, line breaks go after opening braces, around brackets and between entries, and
        /// closing brackets and braces are put on their own indented lines; when false, most of
        /// these parts are written without line breaks.
        /// </summary>
        private bool newLine = true;

        /// <summary>
        /// Defaults to line-broken output.
        /// </summary>
        public FennedorMapJSONWithHashRenderer(FennedorMap fennedorMap)
            : this(fennedorMap, true)
        {
        }

        public FennedorMapJSONWithHashRenderer(FennedorMap fennedorMap, bool newLine)
        {
            this.fennedorMap = fennedorMap;
            this.newLine = newLine;
        }

        public void Render(TextWriter writer)
        {
            // The top-level brace gets no indent; each nested level adds spaces from here.
            RenderFennedorMap(fennedorMap, writer, "");
        }

        public override string ToString()
        {
            // Always returns null, so the rendered text is only available through Render.
            return null;
        }

        protected void RenderFennedorMap(FennedorMap paramFennedorMap, TextWriter writer, String indent)
        {
            // This covers a null top-level map and a null element inside a List<FennedorMap>; a
            // null plain value never reaches here because it falls to the quoted-string branch.
            if (paramFennedorMap == null)
            {
                throw new RendererException("FennedorMapJSONWithHashRenderer.RenderFennedorMap, paramFennedorMap is null");
            }

            // Entries are written in the order of this key array.
            String[] keyArray = paramFennedorMap.GetKeyArray();

            writer.Write(indent + "{");

            if (newLine)
            {
                writer.Write("\n");
            }

            // Entries sit two spaces deeper than their braces, e.g. a top-level map at "" has its
            // entries at "  ".
            String indent2 = "  " + indent;

            for (int i = 0; i < keyArray.Length; i++)
            {
                String currKey = keyArray[i];
                object currentO = paramFennedorMap.GetValue(currKey);
                // For example, key "name" gets the companion entry "nameHash".
                String hashKey = currKey + "Hash";

                //
                // Render key: hashcode
                //
                writer.Write(indent2 + "\"");
                writer.Write(EncodeJSON(hashKey));
                writer.Write("\"");
                writer.Write(":");
                writer.Write("\"");
                {
                    // A null value has no hash code, so the quoted text null is written instead of
                    // calling GetHashCode.
                    if (currentO == null)
                    {
                        writer.Write("null");
                    }
                    else
                    {
                        writer.Write(EncodeJSON(currentO.GetHashCode().ToString()));
                    }
                }
                // The hash entry always takes a comma, because the value entry for the same key
                // follows it.
                writer.Write("\",\n");


                //
                // Render key: value
                //
                writer.Write(indent2 + "\"");
                writer.Write(EncodeJSON(currKey));
                writer.Write("\"");
                writer.Write(":");

                // The type tests need exact generic types. List<T> is not covariant, so
                // List<FennedorMap> and List<string> never match List<object>, and other list types
                // fall through to ToString.
                if (currentO is List<FennedorMap>)
                {
                    // Each map in the list is indented two spaces past indent2, e.g. under a
                    // top-level map the list's maps open at four spaces and their entries sit at
                    // six.
                    List<FennedorMap> list = (List<FennedorMap>)currentO;

                    if (newLine)
                    {
                        writer.Write("\n" + indent2 + "[\n");
                    }
                    else
                    {
                        writer.Write("[");
                    }

                    for (int j = 0; j < list.Count; j++)
                    {
                        FennedorMap o = list[j];

                        RenderFennedorMap(o, writer, indent2 + "  ");
                        if (j < list.Count - 1)
                        {
                            if (newLine)
                            {
                                writer.Write(",\n");
                            }
                            else
                            {
                                writer.Write(",");
                            }
                        }
                    }

                    if (newLine)
                    {
                        writer.Write("\n" + indent2 + "]");
                    }
                    else
                    {
                        writer.Write("]");
                    }

                    // A comma is written only between entries, so with three keys the first two
                    // value entries get one and the last gets none.
                    if (i < keyArray.Length - 1)
                    {
                        if (newLine)
                        {
                            writer.Write(",\n");
                        }
                        else
                        {
                            writer.Write(",");
                        }
                    }
                }

                else if (currentO is List<string>)
                {
                    List<String> list = (List<String>)currentO;

                    if (newLine)
                    {
                        writer.Write("\n" + indent2 + "[\n");
                    }
                    else
                    {
                        writer.Write("[");
                    }

                    for (int j = 0; j < list.Count; j++)
                    {
                        String o = list[j];

                        // A null element is written as the quoted text null; EncodeJSON itself
                        // cannot take null.
                        writer.Write(indent2 + "  \"" + EncodeJSON(o ?? "null") + "\"");

                        if (j < list.Count - 1)
                        {
                            if (newLine)
                            {
                                writer.Write(",\n");
                            }
                            else
                            {
                                writer.Write(",");
                            }
                        }
                    }
                    writer.Write("\n" + indent2 + "]");

                    if (i < keyArray.Length - 1)
                    {
                        if (newLine)
                        {
                            writer.Write(",\n");
                        }
                        else
                        {
                            writer.Write(",");
                        }
                    }
                }
                else if (currentO is List<object>)
                {
                    List<object> list = (List<object>)currentO;
                    // RenderObjectList writes its own opening break and bracket using the indent
                    // it is given, so nothing is written here before the call.
                    RenderObjectList(list, writer, indent2 + "  ");

                    if (i < keyArray.Length - 1)
                    {
                        if (newLine)
                        {
                            writer.Write(",\n");
                        }
                        else
                        {
                            writer.Write(",");
                        }
                    }
                }
                else if (currentO is FennedorMap)
                {
                    // The break puts the nested map's opening brace on its own line at its deeper
                    // indent.
                    if (newLine)
                    {
                        writer.Write("\n");
                    }
                    RenderFennedorMap((FennedorMap)currentO, writer, indent2 + "  ");

                    if (i < keyArray.Length - 1)
                    {
                        if (newLine)
                        {
                            writer.Write(",\n");
                        }
                        else
                        {
                            writer.Write(",");
                        }
                    }
                }
                else
                {
                    // Every other value, including numbers, booleans and null, is written as a
                    // quoted string.
                    writer.Write("\"");

                    if (currentO == null)
                    {
                        writer.Write("null");
                    }
                    else
                    {
                        writer.Write(EncodeJSON(currentO.ToString()));
                    }
                    writer.Write("\"");

                    if (i < keyArray.Length - 1)
                    {
                        if (newLine)
                        {
                            writer.Write(",\n");
                        }
                        else
                        {
                            writer.Write(",");
                        }
                    }
                }
            }

            if (newLine)
            {
                writer.Write("\n" + indent + "}");
            }
            else
            {
                writer.Write("}");
            }
        }

        /// <summary>
        /// Writes a list whose elements can be maps, nested object lists or scalars, recursing into
        /// RenderFennedorMap or itself; separators follow the same rule as map entries, with a
        /// comma between elements and none after the last.
        /// </summary>
        protected void RenderObjectList(List<object> objectList, TextWriter writer, String indent)
        {
            String indent2 = indent;

            if (newLine)
            {
                writer.Write("\n" + indent2 + "[\n");
            }
            else
            {
                writer.Write("[");
            }

            for (int j = 0; j < objectList.Count; j++)
            {
                object o = objectList[j];

                if (o is FennedorMap)
                {
                    RenderFennedorMap((FennedorMap)o, writer, indent2 + "  ");
                }
                else if (o is List<object>)
                {
                    // indent + "  " equals indent2 + "  " here, so nested lists step in by the
                    // same two spaces as maps.
                    RenderObjectList((List<object>)o, writer, indent + "  ");
                }
                else
                {
                    // Any element that is not a map or an object list is written through ToString; a
                    // null one as the text null, like a null value.
                    writer.Write(indent2 + "  \"" + EncodeJSON(o == null ? "null" : o.ToString()) + "\"");
                }

                if (j < objectList.Count - 1)
                {
                    if (newLine)
                    {
                        writer.Write(",\n");
                    }
                    else
                    {
                        writer.Write(",");
                    }
                }
            }

            if (newLine)
            {
                writer.Write("\n" + indent2 + "]");
            }
            else
            {
                writer.Write("]");
            }
        }

        /// <summary>
        /// Requires a non-null value; every caller substitutes the text null first.
        /// </summary>
        protected String EncodeJSON(String value)
        {
            // Backslashes must be doubled first, otherwise the backslashes added for quotes would
            // be doubled too: a"b becomes a\"b, but with the steps swapped it would become a\\"b.
            value = value.Replace("\\", "\\\\");
            value = value.Replace("\"", "\\\"");
            // Line feed and carriage return become spaces here, so the regex below never turns
            // them into escapes: "a\r\nb" becomes "a  b".
            value = value.Replace("\n", " ");
            value = value.Replace("\r", " ");
            // Other control characters such as a tab are written as \uXXXX escapes.
            value = Regex.Replace(value, "[\\x00-\\x1f]", m => "\\u" + ((int)m.Value[0]).ToString("x4"));
            return value;
        }
    }
    /// <summary>
    /// Thrown by RenderFennedorMap when a map to render is null.
    /// </summary>
    [Serializable]
    public class RendererException : Exception
    {
        public RendererException()
            : base()
        {
        }
        public RendererException(String message)
            : base(message)
        {
        }
        public RendererException(String message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
