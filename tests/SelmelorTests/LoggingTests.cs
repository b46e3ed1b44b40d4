/*
 * Each test starts a context under its own runner name, whose log folder is <user
 * folder>/<runner>/Log. xUnit creates a new instance per test and calls Dispose afterwards, which
 * deletes that runner's folder through the runner field. LogFile builds today's file name from
 * identity, UTC date and a letter: 'a' for the first file and 'b' after a roll. ReadLog opens
 * files the handler still has open. The tests cover level filtering and rolling, local timestamps,
 * a file handler moving folders, the verbose flag, performance and memory logs, retention cleanup,
 * and archiving.
 */
using System;
using System.IO;
using System.IO.Compression;
using Fennedor.Common.Archiver;
using Fennedor.Common.Context;
using Fennedor.Common.Logger;
using Fennedor.Common.Util;
using Xunit;

namespace SelmelorTests
{
	public class LoggingTests : IDisposable
	{
		private string runner;

		/// <summary>
		/// The runner's log folder, &lt;user folder&gt;/&lt;runner&gt;/Log.
		/// </summary>
		private string LogDir
		{
			get { return Path.Combine(PathUtil.GetUserPath(), runner, "Log"); }
		}

		private FennedorLogHandler Init(string name, string ini, params string[] args)
		{
			runner = name;
			return (FennedorLogHandler)TestSupport.InitContext(name, ini, args).LogHandler;
		}

		/// <summary>
		/// Today's log file of that identity with that letter.
		/// </summary>
		internal static string LogFile(string dir, string identity, char letter)
		{
			// The name is identity, underscore, the UTC date as two-digit year-month-day, then the
			// letter and ".log".
			return Path.Combine(dir, identity + "_" + DateTime.UtcNow.ToString("yy-MM-dd") + letter + ".log");
		}

		/// <summary>
		/// Reads a log file the handler still holds open.
		/// </summary>
		internal static string ReadLog(string path)
		{
			// The share flags let the file be read while the log handler still has it open for
			// writing.
			using (StreamReader reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete)))
			{
				return reader.ReadToEnd();
			}
		}

		private string OldFile(string path, int daysAgo)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllText(path, "old");
			// Dates the file back by local time so retention and archiving treat it as that many
			// days old.
			File.SetLastWriteTime(path, DateTime.Now.AddDays(-daysAgo));
			return path;
		}

		public void Dispose()
		{
			// Relies on runner having been set by Init or directly by the test.
			Directory.Delete(Path.Combine(PathUtil.GetUserPath(), runner), true);
		}

		[Fact]
		public void LinesAtLevelGoToRollingFileWithExceptionStack()
		{
			// With the level set in this ini the info and trace lines are expected to be dropped
			// and the warning kept. A MaxLogFileSize of 1 makes the file roll quickly.
			Init("LoggingTest_Levels", "[Log]\nLogLevel=5\nMaxLogFileSize=1\n");
			FennedorLogger.LogInfo("below level");
			FennedorLogger.LogTrace("trace line");
			FennedorLogger.LogWarn("at level");
			try
			{
				throw new InvalidOperationException("boom");
			}
			catch (Exception e)
			{
				FennedorLogger.LogException(e);
			}
			string first = ReadLog(LogFile(LogDir, runner, 'a'));
			Assert.Contains("at level", first);
			Assert.DoesNotContain("below level", first);
			Assert.DoesNotContain("trace line", first);
			// LogException must write the stack trace, which names this test method.
			Assert.Contains("at SelmelorTests.LoggingTests.LinesAtLevelGoToRollingFileWithExceptionStack", first);

			// A 1100-character line goes past the size limit, so the next line is expected in the
			// 'b' file.
			FennedorLogger.LogWarn(new string('x', 1100));
			FennedorLogger.LogWarn("rolled on");
			Assert.Contains("rolled on", ReadLog(LogFile(LogDir, runner, 'b')));
		}

		[Fact]
		public void LocalTimeStampsCarryTheirOffset()
		{
			Init("LoggingTest_Local", "[Log]\nLogDateTime=Local\n");
			FennedorLogger.LogWarn("local line");
			// With Local time each stamp ends in milliseconds and a ±hh:mm offset before the tab
			// and the text.
			Assert.Matches("\\.\\d{3}[+-]\\d\\d:\\d\\d\\t.*local line", ReadLog(LogFile(LogDir, runner, 'a')));
		}

		[Fact]
		public void FileHandlerWritesBracesAndFollowsNewFolder()
		{
			runner = "LoggingTest_Folder";
			string first = Path.Combine(LogDir, "first");
			string second = Path.Combine(LogDir, "second");
			Directory.CreateDirectory(first);
			Directory.CreateDirectory(second);
			// The handler is built directly with no context, so runner is set by hand for LogDir
			// and Dispose.
			FileLogHandler handler = new FileLogHandler { Identity = runner, LogLevel = LogLevel.INFORMATION };
			handler.SetLogFile(first, 100000);
			handler.WriteLine(LogLevel.INFORMATION, "one");
			// Text with braces must be written as is, not treated as format placeholders.
			handler.Write("plain {text}");
			Assert.Contains("plain {text}", ReadLog(LogFile(first, runner, 'a')));
			// Pointing the handler at another folder must send later lines to a new file there.
			handler.SetLogFile(second, 100000);
			handler.WriteLine(LogLevel.INFORMATION, "two");
			Assert.Contains("two", ReadLog(LogFile(second, runner, 'a')));
		}

		[Fact]
		public void VerboseArgTurnsDebugOn()
		{
			// The -v arg must let debug lines through even though the ini sets a different level.
			Init("LoggingTest_Verbose", "[Log]\nLogLevel=3\n", "-v");
			FennedorLogger.LogDebug("debug line");
			Assert.Contains("debug line", ReadLog(LogFile(LogDir, runner, 'a')));
		}

		[Fact]
		public void PerformanceAndMemoryLogsGoToTheirOwnFiles()
		{
			Init("LoggingTest_Perf", "[Log]\nPerformanceLog=true\nMemoryLog=true\n");
			PerformancePoint point = new PerformancePoint();
			point.Begin("load");
			point.End("load");
			FennedorLogger.LogDuration("request", 0, 10, 1);
			FennedorLogger.LogDuration("quick", 0, 1, 10);
			// PerformancePoint holds static state, so it is cleared and turned off before other
			// tests run.
			PerformancePoint.Clear();
			PerformancePoint.SetOn(false);
			FennedorMap memory = new FennedorMap();
			memory.SetValue("heap", "4242");
			FennedorLogger.LogMemory(memory);

			// Performance and memory lines go to files whose identity is the runner name plus
			// _PerformanceLog or _MemoryLog.
			Assert.Contains(";load", ReadLog(LogFile(LogDir, runner + "_PerformanceLog", 'a')));
			Assert.Contains(";1;quick;duration=1", ReadLog(LogFile(LogDir, runner + "_PerformanceLog", 'a')));
			Assert.Contains("4242", ReadLog(LogFile(LogDir, runner + "_MemoryLog", 'a')));
		}

		[Fact]
		public void RetentionDeletesOlderLogsZipsAndEmptyFolders()
		{
			FennedorLogHandler handler = Init("LoggingTest_Retention", "[Log]\nLogRetentionDays=2\n");
			FennedorLogger.LogInfo("today");
			// Both files are named like real logs and archive zips and are 5 days old, past the
			// 2-day retention.
			string oldLog = OldFile(Path.Combine(LogDir, runner + "_20-01-01a.log"), 5);
			string oldZip = OldFile(Path.Combine(LogDir, "Archive", "2020", "01", "01", "2020-01-01." + runner + ".logs.zip"), 5);
			DateTime zipTime = File.GetLastWriteTimeUtc(oldZip);

			handler.Cleanup();
			handler.CleanupArchive();

			Assert.False(File.Exists(oldLog));
			Assert.True(File.Exists(LogFile(LogDir, runner, 'a')));
			// Once its only zip is deleted, the empty dated folder tree under Archive is expected
			// to be removed too.
			Assert.False(Directory.Exists(Path.Combine(LogDir, "Archive", "2020")));
			// The deleted zip's message gives its time from before the delete.
			Assert.Contains("delete archived log file " + oldZip + " cause last modification time " + zipTime, ReadLog(LogFile(LogDir, runner, 'a')));
		}

		[Fact]
		public void RetentionZeroKeepsEverything()
		{
			FennedorLogHandler handler = Init("LoggingTest_KeepAll", "[Log]\nLogRetentionDays=0\n");
			// With retention 0 even files 500 days old must stay.
			string oldLog = OldFile(Path.Combine(LogDir, runner + "_20-01-01a.log"), 500);
			string oldZip = OldFile(Path.Combine(LogDir, "Archive", "2020", "01", "01", "2020-01-01." + runner + ".logs.zip"), 500);

			handler.Cleanup();
			handler.CleanupArchive();

			Assert.True(File.Exists(oldLog));
			Assert.True(File.Exists(oldZip));
		}

		[Fact]
		public void ArchiverTaskZipsEarlierDaysAndLeavesToday()
		{
			Init("LoggingTest_Archive", "[Log]\nLogArchiver=true\n");
			FennedorLogger.LogInfo("today");
			DateTime day = DateTime.Now.AddDays(-3);
			// The log is named with a date three days back, and the task is expected to zip it
			// under Archive/yyyy/MM/dd and delete the source.
			string oldLog = OldFile(Path.Combine(LogDir, runner + "_" + day.ToString("yy-MM-dd") + "a.log"), 3);

			new FennedorLogArchiverTask().Run();

			string zip = Path.Combine(LogDir, "Archive", day.ToString("yyyy"), day.ToString("MM"), day.ToString("dd"), day.ToString("yyyy-MM-dd") + "." + runner + ".logs.zip");
			using (ZipArchive archive = ZipFile.OpenRead(zip))
			{
				Assert.NotNull(archive.GetEntry(Path.GetFileName(oldLog)));
			}
			Assert.False(File.Exists(oldLog));
			Assert.True(File.Exists(LogFile(LogDir, runner, 'a')));
		}

		[Fact]
		public void VerifiedArchiveDeletesItsFiles()
		{
			Init("LoggingTest_Verify", "[Log]\n");
			string oldLog = OldFile(Path.Combine(LogDir, "Other", "day.log"), 3);
			// A daily archiver set up by hand. VerifyZip and DeleteArchived together mean the
			// source is deleted once it is in the zip.
			IFennedorArchiver archiver = FennedorArchiverFactory.ArchiverFactory.GetArchiver(FennedorArchiverEnum.DAILY);
			archiver.SourcePath = Path.GetDirectoryName(oldLog);
			archiver.SourcePatterns = new string[] { "*.log" };
			archiver.ArchivePath = Path.Combine(LogDir, "Other", "Archive");
			archiver.ArchiveName = "other";
			archiver.DeleteArchived = true;
			archiver.VerifyZip = true;

			archiver.Archive();

			Assert.False(File.Exists(oldLog));
			// Exactly one "*.other.zip" must exist somewhere under the archive path.
			Assert.Single(Directory.GetFiles(archiver.ArchivePath, "*.other.zip", SearchOption.AllDirectories));
		}
	}
}
