/*
 * A FennedorMap that persists itself as JSON in a single file. The constructor loads the file when
 * it exists. Load replaces the contents with the parsed file, and Save renders the contents back
 * to disk. Reads retry with short pauses and log each failure. Load and Save both lock on the
 * instance, so a Load and a Save on the same object never overlap.
 */
using Fennedor.Common.Logger;
using Fennedor.Common.Parser;
using Fennedor.Common.Renderer;
using Fennedor.Common.Util;
using System;
using System.IO;
using System.Threading;

namespace Fennedor.Common.Context
{
	public class FennedorFileMap : FennedorMap
	{
		private string path;
		/// <summary>
		/// Stream shared by Create, Open and Close; a non-null value means a stream is already
		/// open, which turns Create and Open into no-ops.
		/// </summary>
		private FileStream fs;
		

		public FennedorFileMap(string path)
		{
			this.path = path;
			fs = null;
			if (File.Exists(this.path))
			{
				Load();
			}
		}
		void Create()
		{
			if (fs != null)
			{
				return;
			}
			if (!File.Exists(path))
			{
				fs = new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read);
			} else
			{
				// FileMode.Create truncates the existing file.
				fs = new FileStream(path, FileMode.Create, FileAccess.ReadWrite, FileShare.Read);
			}
		}
		void Open()
		{
			if (fs != null)
			{
				return;
			}
			if (!File.Exists(path))
			{
				if (!Directory.Exists(path))
				{
					Directory.CreateDirectory(Path.GetDirectoryName(path));
				}
				fs = new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read);
			} else
			{
				fs = new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.Read);
			}
		}
		void Close()
		{
			if (fs == null)
			{
				return;
			}
			try
			{
				fs.Close();
			} catch(Exception exc)
			{
				FennedorLogger.LogException(exc);
			}
			// The field is cleared even if Close failed, so a later Open or Create builds a new
			// stream.
			fs = null;
		}
		public String ReadAll()
		{
			// A missing file fails at once and is not retried.
			if (!File.Exists(path))
			{
                throw new Exception("File " + path + " not found");
			}

			int n = 0;
			int maxTries = 5;
			// Makes up to five attempts with 100 ms between them. The sleep also follows the last
			// failed attempt, so a total failure waits about 500 ms before throwing.
			while (n++ < maxTries) {
				try
				{
                    return FileUtil.ReadAllText(path);
				} catch (Exception exc)
				{
					FennedorLogger.LogException(exc);
				}
				
				Thread.Sleep(100);
			}
			throw new Exception("Could not open file " + path + " for read");
		}

		/// <summary>
		/// Renders to a string before taking the lock, so the file write is the only work done
		/// under the lock; there are 5 write attempts with no pause, and if all fail it throws.
		/// </summary>
		public void Save()
		{
			ITextRenderer renderer = new FennedorMapJSONRenderer(this);
			using (TextWriter writer = new StringWriter())
			{
				renderer.Render(writer);

				lock (this)
				{
					int n = 0;
					int maxTries = 5;
					while (n++ < maxTries)
					{
						try
						{
							FileUtil.WriteAllText(path, writer.ToString());
							break;
						}
						catch (Exception exc)
						{
							FennedorLogger.LogException(exc);
						}
					}
					// A break leaves n at 5 or less, and only five failures push it to 6; success
					// on the first try, for example, leaves n at 1.
					if (n > maxTries)
					{
						throw new Exception("Could not open file " + path + " for write");
					}
				}
			}
		}
		public void Load()
		{
			lock (this)
			{
                // ReadAll runs outside the try below, so a missing or unreadable file escapes Load
                // as an exception.
                using (TextReader reader = new StringReader(ReadAll()))
                {
                    try
                    {
                        FennedorMapJSONParser parser = new FennedorMapJSONParser();
                        parser.Parse(reader);
                        FennedorMap map = parser.FennedorMap;
                        // Clear runs only after Parse returns, so a parse error leaves the
                        // existing entries untouched.
                        Clear();
                        if (map != null)
                        {
                            Add(map);
                        }
                    }
                    catch (Exception exc)
                    {
                        FennedorLogger.LogException(exc);
                    }
                    finally
                    {
                        if (reader != null)
                        {
                            reader.Close();
                        }
                    }
                }
			}
		}
	}
}
