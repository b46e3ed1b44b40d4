/*
 * Turns FennedorMap entries into CSV text. Render with a map writes one row of values, Render with
 * a string array writes a quoted header row, and StringToCSVCell quotes any cell that holds the
 * separator, a quote or a line break. Keys fixes the column order, and an entry like "x AS y"
 * makes column y read map key x through keyMapper. If Keys is never set, the first rendered map's
 * key order is kept for all later rows. Neither Render writes a line ending, so the caller ends
 * each row.
 */
using System;
using System.IO;
using System.Text;
using Fennedor.Common.Context;
using Fennedor.Common.Util;

namespace Fennedor.Common.Renderer {
    /// <summary>
    /// Writes one FennedorMap as a single CSV row, with values in the order of Keys. The default
    /// separator is ";".
    /// </summary>
    public class FennedorMapCSVRenderer : IFennedorMapRenderer, ITextRenderer {

        /*
         * @fennedorMap
         * mapitem: {"key0":value0, "key1":value1...}
         * csv:
         * value0, value1, ...
         */
        private FennedorMap fennedorMap;
        private string separator;
        private string[] keys;
        /// <summary>
        /// Maps a column name back to the map key it reads and is filled only by the Keys setter;
        /// names without an alias are absent, so GetStringValueOrDefault returns the name itself.
        /// </summary>
        private FennedorMap keyMapper;

        public FennedorMapCSVRenderer()
            : this(null, ";") {
        }
        public FennedorMapCSVRenderer(FennedorMap fennedorMap)
            : this(fennedorMap, ";") {
        }

        public FennedorMapCSVRenderer(FennedorMap fennedorMap, string separator) {
            this.fennedorMap = fennedorMap;
            this.separator = separator;
            this.keyMapper = new FennedorMap();
        }

        public string[] Keys {
            get {
                return keys;
            }
            // Rewrites the given array in place. For example, {"id", "user_name AS Name"} stores
            // Name -> user_name in keyMapper and leaves {"id", "Name"}, so the header shows Name
            // while rows read user_name. Null clears the keys, and Render then takes them from the
            // next map; aliases already stored in keyMapper stay.
            set {
                this.keys = value;
                if (this.keys == null) {
                    return;
                }
                for (int i = 0; i < this.keys.Length; i++) {
                    if (StringUtil.ContainsIgnoreCase(this.keys[i], " AS ")) {
                        String head = StringUtil.GetHead(this.keys[i], " AS ");
                        String tail = StringUtil.GetTail(this.keys[i], " AS ");
                        this.keyMapper.SetValue(tail, head);
                        this.keys[i] = tail;
                    }
                }

            }
        }

        public void Render(TextWriter writer) {
            this.Render(this.fennedorMap, writer);
        }
        public override string ToString() {
           return null;
        }
        public void Render(FennedorMap paramFennedorMap, TextWriter writer) {
            if (paramFennedorMap == null) {
                throw new RendererException("FennedorMapCSVRenderer.Render, paramFennedorMap is null");
            }
            if (this.keys == null) {
                // Without Keys, the map's own keys are taken and kept for later rows.
                this.keys = paramFennedorMap.GetKeyArray();
            }
            // Every key yields one cell, and a missing or null value writes an empty cell, so a
            // row has Keys.Length cells and Keys.Length - 1 separators.
            for (int i = 0; i < this.keys.Length; i++) {
                string key = this.keys[i];

                object value = paramFennedorMap.GetValue(this.keyMapper.GetStringValueOrDefault(key, key));
                if (value != null) {
                    string csv = StringToCSVCell(value.ToString());
                    if (i > 0) {
                        writer.Write(this.separator);
                    }
                    writer.Write(csv);
                }
                else {
                    if (i > 0) {
                        writer.Write(this.separator);
                    }
                    writer.Write("");
                }
            }
        }
        /// <summary>
        /// Writes a header row. Each name is wrapped in quotes, once: names that need quoting get
        /// theirs from StringToCSVCell.
        /// </summary>
        public void Render(string[] keys, TextWriter writer) {
            if (keys == null) {
                throw new RendererException("FennedorMapCSVRenderer.Render, keys is null");
            }
            for (int i = 0; i < keys.Length; i++) {
                string key = keys[i];

                string csv = this.StringToCSVCell(key);
                if (i > 0) {
                    writer.Write(this.separator);
                }				
                writer.Write(csv.StartsWith("\"") ? csv : "\"" + csv + "\"");
            }
        }
        /// <summary>
        /// Quotes only when needed and doubles each inner quote. With separator ";", the value
        /// a;"b" becomes "a;""b""", while plain abc is returned unchanged.
        /// </summary>
        public string StringToCSVCell(String str) {
            if (str.Contains(this.separator)
                || str.Contains("\"")
                || str.Contains("\r")
                || str.Contains("\n")) {
                StringBuilder sb = new StringBuilder();
                sb.Append("\"");
                foreach (char nextChar in str) {
                    sb.Append(nextChar);
                    if (nextChar == '"') {
                        sb.Append("\"");
                    }
                }
                sb.Append("\"");
                return sb.ToString();
            }
            return str;
        }
    }
}
