/*
 * Runs tasks on System.Threading.Timer callbacks. Schedule and ScheduleAtFixedRate wrap the task
 * in a RunnableTimerCallback, whose start and end events the executor re-raises with the task as
 * sender. Schedule returns a timer that fires once. ScheduleAtFixedRate stores a TimerWrapper in
 * timerMap under the string of the task's key, replacing and disposing any earlier timer for that
 * key. RunnableTimerCallback skips a tick that finds the task's status still RUNNING.
 */
using System;
using System.Threading;
using Fennedor.Common.Context;

namespace Fennedor.Common.Scheduler {
    public class ScheduledExecutor : IScheduledExecutorService, IExecutorService, IExecutor { 

        private FennedorMap timerMap;

        public event System.EventHandler<System.EventArgs> OnStart;
        public event System.EventHandler<System.EventArgs> OnEnd;

        public ScheduledExecutor() {
            this.timerMap = new FennedorMap();
        }

        /// <summary>
        /// Only the two scheduling methods do work; Execute, Shutdown and Submit throw
        /// NotSupportedException.
        /// </summary>
        public void Execute(ITask task) {
            throw new NotSupportedException();
        }

        public Timer Schedule(ITask task, int delay, TimeUnit timeUnit) {
            TimeSpan startTime = new TimeInterval(delay, timeUnit).TimeSpan;
            // A zero period makes the Timer fire only once, after startTime.
            TimeSpan periodTimespan = new TimeSpan(0,0,0,0,0);
            RunnableTimerCallback runnableTimerCallback = new RunnableTimerCallback(task);
            runnableTimerCallback.OnStart += new EventHandler<EventArgs>(this.StartTimerEvent);
            runnableTimerCallback.OnEnd += new EventHandler<EventArgs>(this.EndTimerEvent);
            return new Timer(new TimerCallback(runnableTimerCallback.Callback), null, startTime, periodTimespan);
        }
        public void ScheduleAtFixedRate(ITask task, int initialDelay, int period, TimeUnit timeUnit) {
            TimeSpan delay = new TimeInterval(initialDelay, timeUnit).TimeSpan;
            TimeSpan periodTimespan = new TimeInterval(period, timeUnit).TimeSpan;
            RunnableTimerCallback runnableTimerCallback = new RunnableTimerCallback(task);
            runnableTimerCallback.OnStart += new EventHandler<EventArgs>(this.StartTimerEvent);
            runnableTimerCallback.OnEnd += new EventHandler<EventArgs>(this.EndTimerEvent);
            // Keeps one periodic timer per key. A second call with the same key, for example to
            // change the period from 5 to 10 seconds, disposes the old timer before the new one
            // starts. The map entry keeps the new wrapper referenced after this method returns.
            TimerWrapper timer = (TimerWrapper)this.timerMap.GetValue(task.Key.ToString());
            if (timer != null) {
                timer.Dispose();
            }
            timer = new TimerWrapper(runnableTimerCallback, null, delay, periodTimespan);
            this.timerMap.SetValue(task.Key.ToString(), timer);
        }
        public void Shutdown() {
            throw new NotSupportedException();
        }
        public void Submit(ITask task) {
            throw new NotSupportedException();
        }
        public FennedorMap TimerMap {
            get {
                return this.timerMap;
            }
        }
        /// <summary>
        /// Reports the task itself, not the callback wrapper, as the sender to OnStart subscribers;
        /// events from other senders are ignored.
        /// </summary>
        private void StartTimerEvent(object sender, System.EventArgs eventArgs) {
            if (this.OnStart != null && sender != null && sender is RunnableTimerCallback) {
                RunnableTimerCallback runnable = (RunnableTimerCallback)sender;
                OnStart(runnable.Runnable, eventArgs);
            }
        }
        private void EndTimerEvent(object sender, System.EventArgs eventArgs) {
            if (this.OnEnd != null && sender != null && sender is RunnableTimerCallback) {
                RunnableTimerCallback runnable = (RunnableTimerCallback)sender;
                OnEnd(runnable.Runnable, eventArgs);
            }
        }
    }
    public class RunnableTimerCallback { 
        private IRunnable runnable;
        public event System.EventHandler<System.EventArgs> OnStart;
        public event System.EventHandler<System.EventArgs> OnEnd;

        public RunnableTimerCallback(IRunnable runnable) {
            this.runnable = runnable;
        }
        public IRunnable Runnable {
            get { return this.runnable; }
        }
        /// <summary>
        /// OnStart is raised before the status turns RUNNING, and OnEnd after it returns to
        /// STOPPED. An exception from Run is logged and does not skip these steps, so the status is
        /// reset and OnEnd fires also after a failure.
        /// </summary>
        public void Callback(Object StateInfo) {
            if (this.runnable.Status == RunnableStatus.RUNNING) {
                Fennedor.Common.Logger.FennedorLogger.LogWarn("RunnableTimerCallback.Callback, task " + this.runnable.Key?.ToString() + " already running");
                return;
            }
            OnStart(this, System.EventArgs.Empty);
            this.runnable.Status = RunnableStatus.RUNNING;
            try {
                this.runnable.Run();
            }
            catch (Exception e)
            {
                Fennedor.Common.Logger.FennedorLogger.LogException(e);
            }
            this.runnable.Status = RunnableStatus.STOPPED;
            OnEnd(this, System.EventArgs.Empty);

        }
    }
    /// <summary>
    /// Calls Run on its task directly, with no status check and no events.
    /// </summary>
    public class TaskTimerCallback { 

        private ITask task;

        public TaskTimerCallback(ITask task) {
            this.task = task;
        }
        public void Callback(Object StateInfo) {
            this.task.Run();
        }
    }       
    /// <summary>
    /// Holds the timer created for ScheduleAtFixedRate together with its callback; Dispose stops
    /// the wrapped timer.
    /// </summary>
    public class TimerWrapper { 
        private Timer timer;
        private RunnableTimerCallback runnableTimerCallback;
        private long currentTimeMillis;

        public TimerWrapper(RunnableTimerCallback runnableTimerCallback, Object State, TimeSpan dueTime, TimeSpan period) {
            this.currentTimeMillis = Fennedor.Common.Util.DateTimeUtil.GetCurrentTimeUTCMillis();
            this.runnableTimerCallback = runnableTimerCallback;
            this.timer = new Timer(new TimerCallback(runnableTimerCallback.Callback), State, dueTime, period);
        }
        public RunnableTimerCallback TimerCallback {
            get {
                return runnableTimerCallback;
            }
        }
        public Timer Timer {
            get {
                return timer;
            }
        }
        public void Dispose() {
            this.timer.Dispose();
        }


    }
}
