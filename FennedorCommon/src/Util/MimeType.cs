using System.Web;

namespace Fennedor.Common.Util
{
	/// <summary>
	/// The MIME type of a file by its extension.
	/// </summary>
	public static class MimeType
	{
		public static string GetMimeType(string path)
		{
			return MimeMapping.GetMimeMapping(path);
		}
	}
}
