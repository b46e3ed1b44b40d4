using System;
using System.Globalization;
using System.Reflection;
using Fennedor.Common.Logger;
using Fennedor.Common.Scheduler;
using Fennedor.Common.Util;
using Fennedor.Common.Context;

namespace Fennedor.Common.Context
{
	/// <summary>
	/// Holds one map per configured task, keyed by task key. Each map has the config values plus
	/// the created task under "Task". Execute schedules them in the order they were added.
	/// </summary>
	public class FennedorScheduledTasks
	{
		private FennedorLinkedMap scheduledTaskLinkedMap;
		
		public FennedorScheduledTasks()
		{
			this.scheduledTaskLinkedMap = new FennedorLinkedMap();
		}

		/// Initialise the ordered task list by task key with their scheduled task details
		/// <param name = "scheduledTasksMap">the task map produced by config</param>
		public void Init(FennedorMap scheduledTasksMap)
		{
			// Taken here, where the calling assembly is the one that asked for the tasks.
			Assembly callingAssembly = Assembly.GetCallingAssembly();
			foreach (string scheduledTaskKey in scheduledTasksMap.GetKeyArray())
			{
				// An entry is either a map with a "class" value or a plain class name string.
				FennedorMap scheduledTaskMap = scheduledTasksMap.GetFennedorMap(scheduledTaskKey);
				string scheduledTaskClass = null;
				if (scheduledTaskMap != null)
				{
					scheduledTaskClass = scheduledTaskMap.GetStringValueOrDefault("class", null);
				}
				else 
				{
					scheduledTaskClass = scheduledTasksMap.GetStringValueOrDefault(scheduledTaskKey, null);
				}
				if (scheduledTaskClass == null)
				{
					FennedorLogger.LogError("FennedorScheduledTasks.Init, invalid JSON config, no scheduledTaskClass for scheduled task key = " + scheduledTaskKey);
					continue;
				}

				try
				{
					//Create task
					ITask task = CreateTask(scheduledTaskClass, callingAssembly);

					if (task == null)
					{
						FennedorLogger.LogError("FennedorScheduledTasks.Init, invalid JSON config, cannot create task class " + scheduledTaskClass + " for scheduled task key = " + scheduledTaskKey);
						continue;
					}
					//Add a new FennedorMap that holds the original parameters and a new one for the task.
					FennedorMap taskMap = new FennedorMap();
					if (scheduledTaskMap != null)
					{
						taskMap.Add(scheduledTaskMap);
					}
					taskMap.SetValue("Task", task);
					// An ITaskMap task gets the original config map, not the copy built above, and
					// null for a plain string entry.
					if (task is ITaskMap)
					{
						((ITaskMap)task).TaskMap = scheduledTaskMap;
					}

					//Add the task to the linked hashmap
					this.scheduledTaskLinkedMap.Add(scheduledTaskKey, taskMap);
				}
				catch (Exception e)
				{
					FennedorLogger.LogException(e);
				}
			}
		}

		public void Execute(ScheduledExecutor scheduledExecutor)
		{
			// loop through linked map using get keys
			foreach (string scheduledTaskKey in this.scheduledTaskLinkedMap.GetKeyList())
			{
				FennedorMap taskMap = this.scheduledTaskLinkedMap.GetFennedorMap(scheduledTaskKey);

				ITask task = (ITask)taskMap.GetValue("Task");

				// TaskDelay turns a missing "delay" map into zero seconds, so d below is null only
				// when a Daily interval has no usable time.
				TaskDelay taskDelay = new TaskDelay(taskMap.GetFennedorMap("delay"));

				TaskInterval taskInterval = new TaskInterval(taskMap.GetFennedorMap("interval"));

				TimeInterval i = taskInterval.GetTimeInterval();
				TimeInterval d = taskDelay.GetTimeInterval();

				// A Daily interval replaces any configured delay with the seconds until its next
				// time of day.
				if (taskInterval.IsDaily())
				{
					d = taskInterval.GetTimeDelay();
				}

				// A zero or positive interval takes this branch; with no delay the first run is
				// scheduled at 0.
				if (i != null && i.Value >= 0)
				{
					if (d == null)
					{
						scheduledExecutor.ScheduleAtFixedRate(task, 0, i.Value, i.TimeUnit);
					}
					else 
					{
						scheduledExecutor.ScheduleAtFixedRate(task, d.Value, i.Value, i.TimeUnit);
					}
				}
				else if (d != null && d.Value >= 0)
				{
					// Reached when there is no interval map or its value is negative; with no
					// interval map the period passed is 0.
					if (i == null)
					{
						scheduledExecutor.ScheduleAtFixedRate(task, d.Value, 0, d.TimeUnit);
					}
					else
					{
						scheduledExecutor.ScheduleAtFixedRate(task, d.Value, i.Value, d.TimeUnit);
					}
				}
			}
		}

		public FennedorMap GetTaskMap(string taskKey)
		{
			return this.scheduledTaskLinkedMap.GetFennedorMap(taskKey);
		}

		/// <summary>
		/// Looks up the class in the executing, calling and entry assemblies in that order. The
		/// first one that has it wins, and null means none did.
		/// </summary>
		private ITask CreateTask(string taskClass, Assembly callingAssembly)
		{
			//Try the executing assembly. Only a class that is not found moves on to the next
			//assembly; any other failure reaches Init, which logs it.
			try
			{
				return ReflectionUtil.CreateInstance<ITask>(Assembly.GetExecutingAssembly(), taskClass);
			}
			catch (TypeLoadException)
			{
			}

			//Try the calling assembly.
			try
			{
				return ReflectionUtil.CreateInstance<ITask>(callingAssembly, taskClass);
			}
			catch (TypeLoadException)
			{
			}

			//Try the entry assembly.
			try
			{
				return ReflectionUtil.CreateInstance<ITask>(Assembly.GetEntryAssembly(), taskClass);
			}
			catch (TypeLoadException)
			{
			}
			return null;
		}
	}

	public class TaskInterval
	{
		private FennedorMap intervalMap;

		public TaskInterval(FennedorMap intervalMap)
		{
			this.intervalMap = intervalMap;
		}

		/// <summary>
		/// The match ignores case, so "daily" and "DAILY" also count.
		/// </summary>
		public bool IsDaily()
		{
			if (this.intervalMap == null)
				return false;

			string unit = this.intervalMap.GetStringValueOrDefault("unit", null);

			if (unit == null)
				return false;

			return unit.Equals("Daily", StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Every unit is converted to seconds, e.g. 5 Minutes gives 300 and 2 Hours gives 7200. A
		/// missing value counts as 0, and an unknown or missing unit is read as seconds.
		/// </summary>
		public TimeInterval GetTimeInterval()
		{
			// check null
			if (this.intervalMap == null)
			{
				return null;
			}

			string unit = this.intervalMap.GetStringValueOrDefault("unit", null);
			int value = this.intervalMap.GetIntValueOrDefault("value", 0);

			// if no unit default to seconds
			if (unit == null)
			{
				return new TimeInterval(value, TimeUnit.SECONDS);
			}

			// convert to seconds
			if (unit.Equals("Seconds", StringComparison.OrdinalIgnoreCase))
			{	
				return new TimeInterval(value, TimeUnit.SECONDS);
			}
			// convert to seconds
			else if (unit.Equals("Minutes", StringComparison.OrdinalIgnoreCase))
			{
				return new TimeInterval(value * 60, TimeUnit.SECONDS);
			}
			// convert to seconds
			else if (unit.Equals("Hours", StringComparison.OrdinalIgnoreCase))
			{	
				return new TimeInterval(value * 60 * 60, TimeUnit.SECONDS);
			}
			// convert to seconds
			else if (unit.Equals("Days", StringComparison.OrdinalIgnoreCase))
			{
				// This is int arithmetic, so more than 24855 days exceeds the int range.
				return new TimeInterval(value * 60 * 60 * 24, TimeUnit.SECONDS);
			}
			else if (unit.Equals("Daily", StringComparison.OrdinalIgnoreCase))
			{
				// Daily ignores "value" and always repeats every 86400 seconds.
				return new TimeInterval(60 * 60 * 24, TimeUnit.SECONDS);
			}
			else
			{
				return new TimeInterval(value, TimeUnit.SECONDS);
			}
		}


		public TimeInterval GetTimeDelay()
		{
			if (!this.IsDaily()) 
			{
				return null;
			}

			return this.GetDailyTime();
		}

		/// <summary>
		/// Seconds from now to the next occurrence of the "time" value, in HH:mm or HH:mm:ss.
		/// Example: at 22:00 a time of 06:30 has already passed today, so the run moves to tomorrow
		/// and the delay is 8.5 hours, or 30600 seconds. Returns null when the time is missing or
		/// cannot be parsed.
		/// </summary>
		private TimeInterval GetDailyTime()
		{
			string time = this.intervalMap.GetStringValueOrDefault("time", null);

			if (time == null)
			{
				FennedorLogger.LogError("FennedorScheduledTasks.TaskInterval.GetTimeInterval, invalid Daily, no time attribute found");
				return null;
			}

			long now = DateTimeUtil.GetCurrentTimeMillis();
			string dateString = DateTimeUtil.GetISODateAsString(DateTimeUtil.GetCurrentDateTime());

			try 
			{
				string dateTimeString = dateString + " " + time;
				long runAt = DateTimeUtil.GetTimeMillis(GetStartDateTime(dateTimeString));
				long delay = runAt - now;
				long dayMillis = 86400 * 1000;
				
				// would run yesterday so run tomorrow instead
				if (delay < 0)
				{
					runAt = runAt + dayMillis;
					delay = runAt - now;
				}

				// still less than zero must be invalid time
				if (delay < 0)
				{
					FennedorLogger.LogError("FennedorScheduledTasks.TaskInterval.GetTimeInterval, invalid time attribute " + time);
					return null;
				}

				// Integer division drops any part of a second.
				return new TimeInterval((int)(delay/1000), TimeUnit.SECONDS);	
			}
			catch (Exception e)
			{
				FennedorLogger.LogException(e);
				return null;
			}
		}

		/// <summary>
		/// Converts a string into a date time with a date time format
		/// </summary>
		/// <param name="startDateTimeString">date time string with yyyy-MM-d HH:mm</param>
		/// <returns>the equivalent date time</returns>
		private DateTime GetStartDateTime(string startDateTimeString)
		{
			// "d" takes a one- or two-digit day. The format without seconds is tried first, and if
			// both fail the second format's exception reaches the caller.
			CultureInfo provider = CultureInfo.InvariantCulture;
			try
			{
				return DateTime.ParseExact(startDateTimeString, "yyyy-MM-d HH:mm", provider);
			}
			catch (Exception)
			{				
			}

			try 
			{
				return DateTime.ParseExact(startDateTimeString, "yyyy-MM-d HH:mm:ss", provider);
			}
			catch (Exception e)
			{
				throw e;
			}
		}
	}

	/// <summary>
	/// Delay before a task's first run. A null map becomes zero seconds, so GetTimeInterval never
	/// returns null.
	/// </summary>
	public class TaskDelay
	{
		private FennedorMap delayMap;

		public TaskDelay(FennedorMap delayMap)
		{
			this.delayMap = delayMap;
			if (delayMap == null)
			{
				// default to no delay if no delay map
				this.delayMap = new FennedorMap();
				this.delayMap.SetValue("unit", "Seconds");
				this.delayMap.SetValue("value", 0);
			}
		}
		
		/// <summary>
		/// Same unit conversion as TaskInterval.GetTimeInterval, except that Daily is not
		/// recognised and falls back to seconds.
		/// </summary>
		public TimeInterval GetTimeInterval()
		{
			// check null
			if (this.delayMap == null)
			{
				return null;
			}

			string unit = this.delayMap.GetStringValueOrDefault("unit", null);
			int value = this.delayMap.GetIntValueOrDefault("value", 0);

			// if no unit default to seconds
			if (unit == null)
			{
				return new TimeInterval(value, TimeUnit.SECONDS);
			}

			// convert to seconds
			if (unit.Equals("Seconds", StringComparison.OrdinalIgnoreCase))
			{	
				return new TimeInterval(value, TimeUnit.SECONDS);
			}
			// convert to seconds
			else if (unit.Equals("Minutes", StringComparison.OrdinalIgnoreCase))
			{
				return new TimeInterval(value * 60, TimeUnit.SECONDS);
			}
			// convert to seconds
			else if (unit.Equals("Hours", StringComparison.OrdinalIgnoreCase))
			{	
				return new TimeInterval(value * 60 * 60, TimeUnit.SECONDS);
			}
			// convert to seconds
			else if (unit.Equals("Days", StringComparison.OrdinalIgnoreCase))
			{
				return new TimeInterval(value * 60 * 60 * 24, TimeUnit.SECONDS);
			}
			else
			{
				return new TimeInterval(value, TimeUnit.SECONDS);
			}
		}
	}
}
