/*
 * Scheduled task that archives and prunes the current process's log files. Run reads the
 * FennedorLogHandler and its FileLogHandler from the current context and stops with a warning if
 * either is missing. With archiving off it only runs the handler's log and archive cleanup.
 * Otherwise it configures a cloned daily archiver over the log folder, runs it, then cleans up.
 */
using System.IO;
using System;

using Fennedor.Common.Context;
using Fennedor.Common.Logger;
using Fennedor.Common.Scheduler;

namespace Fennedor.Common.Archiver
{
	public class FennedorLogArchiverTask : ITask
	{
		private RunnableStatus runnableStatus;

		public FennedorLogArchiverTask() { }

		/// <summary>
		/// Fixed key; assignments are ignored.
		/// </summary>
		public object Key { get { return "FennedorLogArchiverTask"; } set { } }

		public RunnableStatus Status {
			get { return runnableStatus; }
			set { runnableStatus = value; }
		}

		/// <summary>
		/// Gives a new task whose Status is at its UNDEFINED default.
		/// </summary>
		public ITask Clone()
		{
			return new FennedorLogArchiverTask();
		}

		public void Run()
		{	
			FennedorLogger.LogInfo("FennedorLogArchiverTask.Run.START");

			FennedorLogHandler _logHandler = (FennedorLogHandler)FennedorContext.CurrentContext.LogHandler;

			if (_logHandler == null)
			{
				FennedorLogger.LogWarn("FennedorLogArchiverTask.Run ignored, logHandler is null");
				return;
			}

			FileLogHandler _fileLogHandler = _logHandler.FileLogHandler;

			if (_fileLogHandler == null)
			{
				FennedorLogger.LogWarn("FennedorLogArchiverTask.Run ignored, fileLogHandler is null");
				return;
			}

			if (!_logHandler.FennedorLogArchiver)
			{
				FennedorLogger.LogWarn("FennedorLogArchiverTask.Run without archiving, just running cleanup");
				// cleanup logs
				_logHandler.Cleanup();
				// cleanup archive
				_logHandler.CleanupArchive();
				return;
			}

			String processLogDirectory = _fileLogHandler.LogFileDirectory;
			String processArchiveDirectory = Path.Combine(processLogDirectory, "Archive");

			Console.WriteLine(processArchiveDirectory);

			// Cast is valid because the DAILY prototype is a FennedorDailyArchiver.
			FennedorDailyArchiver dailyArchiver = (FennedorDailyArchiver) FennedorArchiverFactory.ArchiverFactory.GetArchiver(FennedorArchiverEnum.DAILY);
			if (dailyArchiver == null)
			{
				FennedorLogger.LogWarn("FennedorLogArchiverTask.Run ignored, dailyArchiver is null");
				return;
			}
			// With Identity "svc" the source pattern is "svc*.*" and zips are named "<ISO
			// date>.svc.logs.zip" under the log folder's Archive subfolder. Archived logs are
			// deleted, and VerifyZip stays false.
			dailyArchiver.ArchiveName = _fileLogHandler.Identity + ".logs";
			dailyArchiver.ArchivePath = processArchiveDirectory;
			dailyArchiver.SourcePath = processLogDirectory;
			dailyArchiver.DeleteArchived = true;
			String [] patterns = {_fileLogHandler.Identity + "*.*"};
			dailyArchiver.SourcePatterns = patterns;
			
			// Exceptions from Archive are not caught here, so a failure skips the cleanup and the
			// DONE log below.
			dailyArchiver.Archive();

			// cleanup logs
			_logHandler.Cleanup();
			// cleanup archive
			_logHandler.CleanupArchive();

			FennedorLogger.LogInfo("FennedorLogArchiverTask.Run.DONE");
		}
	}
}
