/*
 * Tests the scheduler pieces. GateTask blocks on a ManualResetEvent until its gate opens, so pool
 * tests can keep tasks running while they check limits. WaitFor polls a condition up to 100 times
 * at 50 ms, about 5 s. InitTasks parses a JSON text and hands its ScheduledTasks map to
 * FennedorScheduledTasks.Init. The tests cover configured tasks at their interval, plain class
 * names, daily delays, interval text, the pool's limit and a one-shot scheduled task.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using Fennedor.Common.Archiver;
using Fennedor.Common.Context;
using Fennedor.Common.Parser;
using Fennedor.Common.Scheduler;
using Fennedor.Common.Util;
using Xunit;

namespace SelmelorTests
{
	public class SchedulerTests
	{
		/// <summary>
		/// A task that waits for its gate, then counts its run.
		/// </summary>
		private class GateTask : ITask
		{
			public readonly ManualResetEvent Gate;
			public int Runs;

			public GateTask(bool open)
			{
				Gate = new ManualResetEvent(open);
			}

			public RunnableStatus Status { get; set; }
			public object Key { get; set; }
			/// <summary>
			/// Clones get an open gate, so a clone never blocks.
			/// </summary>
			public ITask Clone() { return new GateTask(true); }

			public void Run()
			{
				Gate.WaitOne();
				// Runs are counted with Interlocked because Run is called on pool or timer
				// threads.
				Interlocked.Increment(ref Runs);
			}
		}

		private static bool WaitFor(Func<bool> condition)
		{
			// Stops early once the condition holds; the last check gives the result even after the
			// timeout.
			for (int i = 0; i < 100 && !condition(); i++)
			{
				Thread.Sleep(50);
			}
			return condition();
		}

		private static FennedorScheduledTasks InitTasks(string json)
		{
			FennedorMapJSONParser parser = new FennedorMapJSONParser();
			parser.Parse(new StringReader(json));
			FennedorScheduledTasks tasks = new FennedorScheduledTasks();
			tasks.Init(parser.FennedorMap.GetFennedorMap("ScheduledTasks"));
			return tasks;
		}

		[Fact]
		public void ConfiguredTasksRunAtTheirRateAndUnknownClassIsSkipped()
		{
			string runner = "SchedulerTest_Tasks";
			TestSupport.InitContext(runner, "[Log]\n");
			try
			{
				// The archiver runs every second. NoSuchTask cannot be created, so it is expected
				// to be logged and left out.
				FennedorScheduledTasks tasks = InitTasks("{\"ScheduledTasks\": {"
					+ "\"archiver\": {\"class\": \"Fennedor.Common.Archiver.FennedorLogArchiverTask\", \"interval\": {\"unit\": \"Seconds\", \"value\": \"1\"}},"
					+ "\"unknown\": {\"class\": \"NoSuchTask\"}}}");
				ScheduledExecutor executor = new ScheduledExecutor();
				tasks.Execute(executor);
				// 2.5 s leaves time for at least two runs of the one-second task.
				Thread.Sleep(2500);
				// The timers are disposed so the task stops firing before the log is read and the
				// folder deleted.
				foreach (string key in executor.TimerMap.GetKeyArray())
				{
					((TimerWrapper)executor.TimerMap.GetValue(key)).Dispose();
				}

				string log = LoggingTests.ReadLog(LoggingTests.LogFile(Path.Combine(PathUtil.GetUserPath(), runner, "Log"), runner, 'a'));
				Assert.True(Regex.Matches(log, "FennedorLogArchiverTask.Run.START").Count >= 2);
				Assert.Contains("cannot create task class NoSuchTask", log);
				Assert.Null(tasks.GetTaskMap("unknown"));
			}
			finally
			{
				Directory.Delete(Path.Combine(PathUtil.GetUserPath(), runner), true);
			}
		}

		[Fact]
		public void TaskGivenAsPlainClassNameIsKept()
		{
			FennedorScheduledTasks tasks = InitTasks("{\"ScheduledTasks\": {\"plain\": \"FennedorLogArchiverTask\"}}");
			Assert.IsType<FennedorLogArchiverTask>(tasks.GetTaskMap("plain").GetValue("Task"));
		}

		[Fact]
		public void DailyTaskWaitsUntilItsTimeTomorrow()
		{
			FennedorMap interval = new FennedorMap();
			interval.SetValue("unit", "Daily");
			// A time 30 minutes ago has already passed today, so the first run is expected
			// tomorrow, between 23 and 24 hours away.
			interval.SetValue("time", DateTime.Now.AddMinutes(-30).ToString("HH:mm"));
			TaskInterval taskInterval = new TaskInterval(interval);

			Assert.Equal(86400, taskInterval.GetTimeInterval().Value);
			Assert.InRange(taskInterval.GetTimeDelay().Value, 23 * 3600, 24 * 3600);
		}

		[Fact]
		public void TimeIntervalWritesMillisAndLongUnits()
		{
			// In SQL form milliseconds are written as microseconds: 5 ms gives 5000.
			Assert.Equal("5000 MICROSECOND", new TimeInterval(5, TimeUnit.MILLIS).ToSQLString());
			Assert.Equal("2 Months", new TimeInterval(2, TimeUnit.MONTHS).ToString());
			Assert.Equal("3 Years", new TimeInterval(3, TimeUnit.YEARS).ToString());
		}

		[Fact]
		public void ThreadPoolRunsUpToMaxAtOnce()
		{
			// The pool allows two tasks, and both closed-gate tasks stay running, so a third
			// Execute must throw ThreadPoolException.
			ThreadPoolExecutor pool = new ThreadPoolExecutor(2);
			GateTask first = new GateTask(false);
			GateTask second = new GateTask(false);
			pool.Execute(first);
			pool.Execute(second);

			Assert.Throws<ThreadPoolException>(() => pool.Execute(new GateTask(true)));
			first.Gate.Set();
			second.Gate.Set();
			// After the gates open, both tasks finish and leave the pool.
			Assert.True(WaitFor(() => pool.Count == 0));
			Assert.Equal(2, first.Runs + second.Runs);
			// Each task gets its own key from the pool.
			Assert.NotEqual(first.Key, second.Key);
		}

		[Fact]
		public void ScheduledTaskFiresOnceAfterTimeoutUnlessStopped()
		{
			GateTask task = new GateTask(true);
			// Fires once, 100 ms after Start.
			ScheduledTask scheduled = new ScheduledTask(task, 100);
			int completes = 0;
			scheduled.Complete += (sender, e) => Interlocked.Increment(ref completes);

			scheduled.Start();
			// Stopping before the timeout means no run even after 400 ms.
			scheduled.Stop();
			Thread.Sleep(400);
			Assert.Equal(0, task.Runs);

			// Restart with 50 ms fires exactly once; 300 ms later there is still one run and one
			// Complete event.
			scheduled.Restart(50);
			Assert.True(WaitFor(() => task.Runs == 1));
			Thread.Sleep(300);
			Assert.Equal(1, task.Runs);
			Assert.Equal(1, completes);
		}
	}
}
