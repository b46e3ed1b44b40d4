/*
 * Packs source files into one zip per day, working through the days one at a time. Archive rescans
 * the source folder on each pass and picks the first unhandled file last written before the cutoff
 * from DateTimeUtil. ArchiveDay zips every file FileUtil.BelongsToDate assigns to that file's
 * date, optionally verifies and deletes them, and returns how many it packed. Archive repeats
 * while that count is above zero.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Fennedor.Common.Context;
using Fennedor.Common.Logger;
using Fennedor.Common.Util;


namespace Fennedor.Common.Archiver
{
	public class FennedorDailyArchiver : FennedorArchiverAdapter
	{
		public override void Archive()
		{
			// Records files that already triggered a pass; without it, when DeleteArchived is
			// false the same file would be picked on every rescan and the loop would never end.
			FennedorMap archived = new FennedorMap();

			String[] files;
			DateTime previousDateTime;

			int daysArchived;
			do
			{
				// A pass that finds no old file, or whose date matches no file, leaves this at 0
				// and ends the loop.
				daysArchived = 0;

				files = GetSourceFiles();

				// do not archive the current time
				previousDateTime = DateTimeUtil.GetPreviousDateTime(DateTimeUtil.GetCurrentDateTime());

				foreach (String file in files)
				{
					if (archived.HasKey(file))
					{
						// already archived
						continue;
					}

					DateTime lastWriteTime = System.IO.File.GetLastWriteTime(file);

					if (lastWriteTime < previousDateTime)
					{
						try
						{
							daysArchived = ArchiveDay(files, lastWriteTime);
							// mark as archived, not to repeat some cases
							archived.SetValue(file, file);

						}
						catch (Exception e)
						{
							FennedorLogger.LogException(e);
							throw new FennedorArchiverException(e.ToString());
						}
						// exit foreach loop
						break;
					}
				}

			} while (daysArchived > 0);
		}

		/// <summary>
		/// files is the whole snapshot from the pass, so it is filtered by date twice here; the zip
		/// is created with overwrite, so archiving a date again replaces its earlier zip.
		/// </summary>
		private int ArchiveDay(string[] files, DateTime dateTime)
		{
			int filesAvailable = 0;

			foreach (String file in files)
			{
				if (FileUtil.BelongsToDate(file, dateTime))
				{
					filesAvailable++;
				}
			}

			if (filesAvailable <= 0)
			{
				FennedorLogger.LogInfo("daily archiver, no files to archive to time = " + dateTime.ToString());
				return 0;
			}

			FennedorLogger.LogInfo("daily archiver, date = " + dateTime.ToString());

			String zipFilename = GetZipFilename(dateTime);

			List<String> filesArchived = new List<string>();

			ZipFileUtil zipFileUtil = new ZipFileUtil(zipFilename);

			zipFileUtil.Create(/* overwrite = */ true);
			FennedorLogger.LogInfo("archive create = " + zipFilename);

			try
			{
				foreach (String file in files)
				{
					if (FileUtil.BelongsToDate(file, dateTime))
					{
						zipFileUtil.AddFile(file);
						filesArchived.Add(file);
					}
				}
			}
			finally
			{
				// close archive file in any case
				zipFileUtil.Close();
			}

			// Runs after Close so the finished file is checked; a failure is logged and rethrown
			// before any source file is deleted.
			if (VerifyZip)
			{
				try
				{
					// throws if verification fails
					zipFileUtil.Verify(filesArchived);
				}
				catch (Exception ex)
				{
					FennedorLogger.LogError("archive verification failed, archive = " + zipFilename);
					throw ex;
				}
			}

			if (DeleteArchived)
			{
				foreach (String file in filesArchived)
				{
					if(FileUtil.DeleteFile(file)) {
						FennedorLogger.LogInfo(" archived file deleted = " + file);
					}
				}
			}

			return filesArchived.Count;
		}

		/// <summary>
		/// The folder is ArchivePath/year/month/day with month and day padded to two digits, so
		/// month 3, day 7 gives .../03/07. The file name is the ISO date, a dot, ArchiveName and
		/// ".zip".
		/// </summary>
		private String GetZipFilename(DateTime dateTime)
		{
            ConfigPath configPath = new ConfigPath(Path.Combine(this.ArchivePath, dateTime.Year.ToString(),
                                                  dateTime.Month.ToString().PadLeft(2, '0'),
                                                  dateTime.Day.ToString().PadLeft(2, '0')));

            return Path.Combine(configPath.Path, DateTimeUtil.GetISODateAsString(dateTime) + "." + this.ArchiveName + ".zip");
		}

		public override Factoryable Clone()
        {
            return new FennedorDailyArchiver();
        }
	}
}
