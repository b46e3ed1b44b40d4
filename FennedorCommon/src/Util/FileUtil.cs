using System;
using System.IO;
using System.Text;

namespace Fennedor.Common.Util
{
	/// <summary>
	/// File helpers; text is read and written as UTF-8.
	/// </summary>
	public static class FileUtil
	{
		public static string ReadAllText(string path)
		{
			return File.ReadAllText(path, Encoding.UTF8);
		}

		public static void WriteAllText(string path, string text)
		{
			File.WriteAllText(path, text, Encoding.UTF8);
		}

		/// <summary>
		/// Deletes the file; true when it was there and is gone.
		/// </summary>
		public static bool DeleteFile(string path)
		{
			if (!File.Exists(path))
			{
				return false;
			}
			File.Delete(path);
			return !File.Exists(path);
		}

		/// <summary>
		/// True when the file was last written on the day of the given date.
		/// </summary>
		public static bool BelongsToDate(string path, DateTime date)
		{
			return File.GetLastWriteTime(path).Date == date.Date;
		}
	}
}
