using System.Collections;
using System.IO;
using Fennedor.Common.Context;

namespace Fennedor.Common.Renderer
{
	/// <summary>
	/// Writes a FennedorMap as the JSON that FennedorMapJSONParser reads back: nested maps and lists,
	/// every other value as a quoted string (null as an empty one).
	/// </summary>
	public class FennedorMapJSONRenderer : ITextRenderer
	{
		private readonly FennedorMap fennedorMap;

		public FennedorMapJSONRenderer(FennedorMap fennedorMap)
		{
			this.fennedorMap = fennedorMap;
		}

		public void Render(TextWriter writer)
		{
			RenderValue(fennedorMap, writer);
		}

		private static void RenderValue(object value, TextWriter writer)
		{
			if (value is FennedorMap)
			{
				FennedorMap map = (FennedorMap)value;
				writer.Write("{");
				string separator = "";
				foreach (string key in map.GetKeyArray())
				{
					writer.Write(separator + "\"" + EncodeJSON(key) + "\":");
					RenderValue(map.GetValue(key), writer);
					separator = ",";
				}
				writer.Write("}");
			}
			else if (value is IList)
			{
				writer.Write("[");
				string separator = "";
				foreach (object item in (IList)value)
				{
					writer.Write(separator);
					RenderValue(item, writer);
					separator = ",";
				}
				writer.Write("]");
			}
			else
			{
				writer.Write("\"" + EncodeJSON(value == null ? "" : value.ToString()) + "\"");
			}
		}

		/// <summary>
		/// The escaping of FennedorMapJSONWithHashRenderer without its \uXXXX escapes, which
		/// FennedorMapJSONParser does not decode.
		/// </summary>
		private static string EncodeJSON(string value)
		{
			return value.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", " ").Replace("\r", " ");
		}
	}
}
