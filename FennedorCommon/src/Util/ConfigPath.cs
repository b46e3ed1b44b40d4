using System.IO;

namespace Fennedor.Common.Util
{
	/// <summary>
	/// A configured folder: its full path, created when missing.
	/// </summary>
	public class ConfigPath
	{
		private readonly string path;

		public ConfigPath(string path)
		{
			this.path = System.IO.Path.GetFullPath(path);
			Directory.CreateDirectory(this.path);
		}

		public string Path
		{
			get { return path; }
		}
	}
}
