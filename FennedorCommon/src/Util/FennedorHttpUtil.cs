using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Web;
using Fennedor.Common.Context;
using Fennedor.Common.Renderer;

namespace Fennedor.Common.Util
{
	/// <summary>
	/// Reads request values into FennedorMaps and writes FennedorMaps as responses.
	/// </summary>
	public static class FennedorHttpUtil
	{
		/// <summary>
		/// The decoded values of the query string.
		/// </summary>
		public static FennedorMap GetQueryFennedorMap(HttpListenerRequest request)
		{
			return ToFennedorMap(HttpUtility.ParseQueryString(request.Url.Query, Encoding.UTF8), new FennedorMap());
		}

		/// <summary>
		/// The values of a form-urlencoded body; empty for any other body. The body is read once.
		/// </summary>
		public static FennedorMap GetPostFennedorMap(HttpListenerRequest request)
		{
			return GetPostFennedorMap(request, new FennedorMap());
		}

		/// <summary>
		/// The query values and then the body's values, which win on the same key.
		/// </summary>
		public static FennedorMap GetRequestFennedorMap(HttpListenerRequest request)
		{
			return GetPostFennedorMap(request, GetQueryFennedorMap(request));
		}

		public static void FennedorMapHttpJSONResponse(HttpListenerResponse response, FennedorMap map)
		{
			StringWriter writer = new StringWriter();
			new FennedorMapJSONRenderer(map).Render(writer);
			response.ContentType = "application/json; charset=utf-8";
			WriteBytes(response, Encoding.UTF8.GetBytes(writer.ToString()));
		}

		/// <summary>
		/// Writes the map's Image (text or bytes) with its ImageMimeType as the content type.
		/// </summary>
		public static void FennedorMapHttpImageResponse(HttpListenerResponse response, FennedorMap imageMap)
		{
			object image = imageMap.GetValue("Image");
			response.ContentType = imageMap.GetStringValueOrDefault("ImageMimeType", "application/octet-stream");
			WriteBytes(response, image as byte[] ?? Encoding.UTF8.GetBytes(image == null ? "" : image.ToString()));
		}

		/// <summary>
		/// Answers 500 and closes the response; a reply that has already begun can only be cut off.
		/// </summary>
		public static void CloseWithServerError(HttpListenerResponse response)
		{
			try
			{
				response.StatusCode = 500;
				response.Close();
			}
			catch (Exception)
			{
				response.Abort();
			}
		}

		private static FennedorMap GetPostFennedorMap(HttpListenerRequest request, FennedorMap map)
		{
			if (!request.HasEntityBody || !StringUtil.StartsWithIgnoreCase(request.ContentType, "application/x-www-form-urlencoded"))
			{
				return map;
			}
			Encoding encoding = request.ContentEncoding ?? Encoding.UTF8;
			using (StreamReader reader = new StreamReader(request.InputStream, encoding))
			{
				return ToFennedorMap(HttpUtility.ParseQueryString(reader.ReadToEnd(), encoding), map);
			}
		}

		private static FennedorMap ToFennedorMap(NameValueCollection values, FennedorMap map)
		{
			foreach (string key in values.AllKeys)
			{
				if (key != null)
				{
					map.SetValue(key, values[key]);
				}
			}
			return map;
		}

		private static void WriteBytes(HttpListenerResponse response, byte[] bytes)
		{
			response.ContentLength64 = bytes.Length;
			response.OutputStream.Write(bytes, 0, bytes.Length);
		}
	}
}
