/*
 * Base for archivers that holds the source folder, file patterns, archive folder, archive name and
 * delete/verify flags, all set by a caller before the subclass's Archive runs. GetSourceFiles
 * lists what to pack from SourcePath and SourcePatterns. CleanupArchive reads the retention days
 * from the current context's FennedorLogHandler and deletes zips under ArchivePath whose names end
 * in ArchiveName plus ".zip", as found by GetFilesReadyForCleanupArchive. It then removes empty
 * folders under ArchivePath. ArchiveName and ArchivePath must therefore be set before cleanup as
 * well as before archiving.
 */
using System;
using System.IO;

using Fennedor.Common.Context;
using Fennedor.Common.Logger;
using Fennedor.Common.Util;

namespace Fennedor.Common.Archiver
{
	public abstract class FennedorArchiverAdapter : IFennedorArchiver
	{
		public abstract void Archive();

		public abstract Factoryable Clone();

		public string ArchiveName
		{
			get { return archiveName; }
			set
			{
				archiveName = value;
			}
		}

		/// <summary>
		/// The value is wrapped in a ConfigPath on set, and the getter reads that field, so this
		/// property and SourcePath must be set before they are read.
		/// </summary>
		public string ArchivePath
		{
			get { return archivePath.Path; }
			set
			{
                this.archivePath = new ConfigPath(value);
            }
        }

        public string SourcePath
        {
            get { return sourcePath.Path; }
            set
            {
                this.sourcePath = new ConfigPath(value);
            }
        }

		public string[] SourcePatterns
		{
			get { return sourcePatterns; }
			set
			{
                this.sourcePatterns = value;
            }
        }

		public bool DeleteArchived
		{
			get {

                    return this.deleteArchived; 
                
                }
			set { 
                
                    this.deleteArchived = value; 
                
                }
        }

		public bool VerifyZip
		{
			get { return this.verifyZip;}
			set { this.verifyZip = value;}
		}

		/// <summary>
		/// Returns null, not an empty array, when there is no log handler or retention is 0, so 0
		/// days turns cleanup off. Otherwise the pattern is "*" + ArchiveName + ".zip": with
		/// ArchiveName "svc.logs" it is "*svc.logs.zip", which matches the names
		/// FennedorDailyArchiver gives its zips.
		/// </summary>
		public String[] GetFilesReadyForCleanupArchive()
		{
			// attempt to get log handler if exists
			FennedorLogHandler _logHandler = (FennedorLogHandler) FennedorContext.CurrentContext.LogHandler;

			// The cast above throws InvalidCastException for a handler of another type, so only a
			// missing handler reaches this check.
			if (_logHandler == null)
			{
				FennedorLogger.LogWarn("FennedorArchiverAdapter.GetFilesReadyForCleanupArchive ignored, logHandler is null");
				return null;
			}

			if (_logHandler.FennedorLogRetentionDays == 0)
			{
				FennedorLogger.LogWarn("FennedorArchiverAdapter.GetFilesReadyForCleanupArchive ignored, retention days is 0");
				if (_logHandler.CleanupShowConsole)
				{
					Console.WriteLine("FennedorArchiverAdapter.GetFilesReadyForCleanupArchive ignored, retention days is 0");
				}
				return null;
			}

			string[] patterns = {"*" + this.archiveName + ".zip"};

			// find all archived file older than
			return PathUtil.GetFilesRecursiveOlderThanDays(this.archivePath.Path, patterns, _logHandler.FennedorLogRetentionDays);
		}

		/// <summary>
		/// Deletes the returned files one by one, logging any failure and going on to the next. It
		/// then removes empty folders under ArchivePath even when nothing was deleted. With
		/// CleanupShowConsole set, each message is also echoed to the console.
		/// </summary>
		public void CleanupArchive()
		{
			// attempt to get log handler if exists
			FennedorLogHandler _logHandler = (FennedorLogHandler)FennedorContext.CurrentContext.LogHandler;
			if (_logHandler == null)
			{
				// Without a log handler cleanup is disabled, as GetFilesReadyForCleanupArchive warns.
				return;
			}

			// get all archive files ready for cleanup
			String[] files = GetFilesReadyForCleanupArchive();

			if (files == null ||
				files.Length == 0)
			{
				FennedorLogger.LogInfo("FennedorLogHandler.CleanupArchive, no archived log files ready for cleanup");

				if (_logHandler.CleanupShowConsole)
				{
					Console.WriteLine("FennedorLogHandler.CleanupArchive, no archived log files ready for cleanup");
				}
			}
			else
			{
				DateTime currentDateTime = DateTimeUtil.GetCurrentDateTimeUTC();
				// Used only in the log text: with 30 retention days it is the current UTC time
				// minus 30 days, while the files themselves were already chosen by PathUtil.
				DateTime archiveExpireDateTime = currentDateTime.AddDays(-_logHandler.FennedorLogRetentionDays);

				// delete all archive log files that are ready for cleanup
				foreach (String file in files)
				{
					try
					{
						// Read before deleting, since the timestamp is logged and the file is gone
						// afterwards.
						DateTime lastWriteTime = System.IO.File.GetLastWriteTimeUtc(file);
						File.Delete(file);
						FennedorLogger.LogInfo("FennedorArchiverAdapter.CleanupArchive, delete archived log file " + file + " cause last modification time " +
							lastWriteTime + " is older than " + _logHandler.FennedorLogRetentionDays + " days limit " + archiveExpireDateTime);

						if (_logHandler.CleanupShowConsole)
						{
							Console.WriteLine("FennedorArchiverAdapter.CleanupArchive, delete archived log file " + file + " cause last modification time " +
							lastWriteTime + " is older than " + _logHandler.FennedorLogRetentionDays + " days limit " + archiveExpireDateTime);
						}

					}
					catch (Exception e)
					{
						FennedorLogger.LogException(e);
					}
				}
			}

			// cleanup empty directories
			String [] archiveEmptyDirs = {"*.*"};
			String [] dirs = PathUtil.GetDirectoriesRecursive(this.archivePath.Path, archiveEmptyDirs);

			// iterate in reverse order, to get the bottom of the list first
			// it will then propagate up
			for (int i = (dirs.Length - 1); i >= 0; i--)
			{
				var dir = dirs[i];
				if (PathUtil.IsDirectoryEmpty(dir))
				{
					try
					{
						Directory.Delete(dir);
						FennedorLogger.LogInfo("FennedorArchiverAdapter.CleanupArchive, delete empty directory " + dir);

						if (_logHandler.CleanupShowConsole)
						{
							Console.WriteLine("FennedorArchiverAdapter.CleanupArchive, delete empty directory " + dir);
						}
					}
					catch (Exception e) {
						FennedorLogger.LogException(e);
						if (_logHandler.CleanupShowConsole)
						{
							Console.WriteLine("FennedorArchiverAdapter.CleanupArchive, cannot delete empty directory " + dir + ", " + e.Message);
						}
					}
				}
			}
		}

		/// <summary>
		/// Both SourcePath and SourcePatterns must be set first; the result is what
		/// PathUtil.GetFiles finds for those patterns in that folder.
		/// </summary>
		protected String[] GetSourceFiles()
		{
            return PathUtil.GetFiles(this.sourcePath.Path, this.sourcePatterns);
		}

		/// <summary>
		/// Settings start null or false until set through the properties; a factory clone starts
		/// from these defaults, not from the prototype's values.
		/// </summary>
		private String[] sourcePatterns = null;
		private ConfigPath sourcePath = null;
		private String archiveName = null;
		private ConfigPath archivePath = null;
		private bool deleteArchived = false;
		private bool verifyZip = false;

		private string processName = null;
	}
}
