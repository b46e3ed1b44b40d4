/*
 * Runs a task once after a delay measured by a System.Timers.Timer. When the interval elapses,
 * TimerElapsed stops and detaches the timer that fired, clears the field if it still holds that
 * timer, starts task.Run on the thread pool and raises Complete. Complete is raised right after
 * the task is queued, so it does not wait for Run to finish. Start after a firing builds a fresh
 * timer because the field is then null, and Restart replaces the timer with one using the new
 * interval.
 */
using System.Timers;

namespace Fennedor.Common.Scheduler {
    public class ScheduledTask {
        private readonly ITask task;
        private System.Timers.Timer timer;
        private int timeoutMillis;

        public event System.EventHandler<System.EventArgs> Complete;

        public ScheduledTask(ITask task, int timeoutMillis) {
            this.task = task;
            this.timeoutMillis = timeoutMillis;
            this.timer = new System.Timers.Timer() { Interval = timeoutMillis };
            this.timer.Elapsed += new ElapsedEventHandler(this.TimerElapsed);
        }
        public void Start() {
            if (this.timer == null) {
                this.timer = new System.Timers.Timer() { Interval = timeoutMillis };
                this.timer.Elapsed += new ElapsedEventHandler(this.TimerElapsed);
            }
            if (this.timer != null) {
                this.timer.Start();
            }
        }
        public bool IsEnabled() {
            if (this.timer == null) {
                return false;
            }
            return this.timer.Enabled;
        }
        public void Restart(int timeoutMillis) {
            this.timeoutMillis = timeoutMillis;
            this.Stop();
            this.timer =  new System.Timers.Timer() { Interval = timeoutMillis };
            this.timer.Elapsed += new ElapsedEventHandler(this.TimerElapsed);
            this.timer.Start();
        }
        public void Stop() {
            if (this.timer != null) {
                this.timer.Stop();
                this.timer.Elapsed -= new ElapsedEventHandler(this.TimerElapsed);
            }
        }
        public ITask GetTask() {
            return this.task;
        }

        private void TimerElapsed(object sender, ElapsedEventArgs e) {
            // The timer that fired is the sender; the field may already hold a newer one.
            System.Timers.Timer elapsedTimer = (System.Timers.Timer)sender;
            elapsedTimer.Stop();
            elapsedTimer.Elapsed -= new ElapsedEventHandler(this.TimerElapsed);
            // Sets the field to null only if it still holds the timer that fired; if Restart has
            // already installed a new timer, that one is kept.
            System.Threading.Interlocked.CompareExchange(ref this.timer, null, elapsedTimer);
            System.Threading.Tasks.Task.Run(() => {
                this.task.Run();
            });
            // Complete is raised only when someone subscribed.
            Complete?.Invoke(this, e);
        }
    }
}
