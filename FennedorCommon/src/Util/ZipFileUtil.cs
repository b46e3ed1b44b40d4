using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace Fennedor.Common.Util
{
	/// <summary>
	/// Writes a zip archive file by file and checks it afterwards.
	/// </summary>
	public class ZipFileUtil
	{
		private readonly string zipFile;

		private ZipArchive archive;

		public ZipFileUtil(string zipFile)
		{
			this.zipFile = zipFile;
		}

		public void Create(bool overwrite)
		{
			archive = new ZipArchive(new FileStream(zipFile, overwrite ? FileMode.Create : FileMode.CreateNew), ZipArchiveMode.Create);
		}

		/// <summary>
		/// Adds the file under its file name.
		/// </summary>
		public void AddFile(string path)
		{
			ZipArchiveEntry entry = archive.CreateEntry(Path.GetFileName(path));
			using (Stream output = entry.Open())
			using (Stream input = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			{
				input.CopyTo(output);
			}
		}

		public void Close()
		{
			archive.Dispose();
		}

		/// <summary>
		/// Throws unless each file is in the archive with its length.
		/// </summary>
		public void Verify(List<string> files)
		{
			using (ZipArchive check = ZipFile.OpenRead(zipFile))
			{
				foreach (string file in files)
				{
					ZipArchiveEntry entry = check.GetEntry(Path.GetFileName(file));
					if (entry == null || entry.Length != new FileInfo(file).Length)
					{
						throw new IOException("archive " + zipFile + " does not hold " + file);
					}
				}
			}
		}
	}
}
