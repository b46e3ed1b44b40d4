/*
 * Runs each IRunnable on its own new thread while limiting how many run at once. threadMap records
 * every live thread: Execute adds the thread before starting it, and the thread's finally block
 * removes it, so Count falls as runs end. When Count has reached Max, Execute throws
 * ThreadPoolException and starts nothing. Cleanup drops entries for threads that are no longer
 * alive.
 */
using System;
using System.Collections.Concurrent;
using System.Timers;

namespace Fennedor.Common.Scheduler {
    public class ThreadPoolExecutor {

        private int max;
        private ConcurrentDictionary<System.Threading.Thread, System.Threading.Thread> threadMap;

        public ThreadPoolExecutor(int max) {
            this.max = max;
            this.threadMap = new ConcurrentDictionary<System.Threading.Thread, System.Threading.Thread>();
        }
        /// <summary>
        /// A new Max takes effect on the next Execute and does not affect threads already running.
        /// With Max 0, every Execute throws.
        /// </summary>
        public int Max { 
            get {
                return this.max;
            }
            set {
                this.max = value;
            }
        }
        public int Count {
            get {
                return threadMap.Count;
            }
        }
        public void Execute(IRunnable runnable) {
            System.Threading.Thread t = new System.Threading.Thread(() => {
                try {
                    // The runnable's Key is overwritten with the running thread, which is the key
                    // the finally block removes from threadMap.
                    runnable.Key = System.Threading.Thread.CurrentThread;
                    runnable.Run();
                }
                catch (Exception e) {
                    Fennedor.Common.Logger.FennedorLogger.LogException(e);
                }
                finally {
                    // The entry is removed when Run ends, also when it throws.
                    System.Threading.Thread value = null;
                    threadMap.TryRemove((System.Threading.Thread)runnable.Key, out value);
                }
            });
            // Checking the count and adding the thread happen under one lock, so concurrent callers
            // cannot push the count past max.
            lock (this.threadMap) {
                // For example, with Max 2 and two threads still in the map, a third call throws
                // and its thread object is discarded unstarted.
                if (threadMap.Count >= this.max) {
                    throw new ThreadPoolException("busy");
                }
                threadMap[t] = t;
            }
            t.Start();
        }
       
        public void Cleanup() {
            Fennedor.Common.Logger.FennedorLogger.LogInfo("ThreadPoolExecutor.Cleanup before, threadMap count = " + this.threadMap.Count.ToString());
            try {
                foreach (System.Threading.Thread t in threadMap.Keys) {
                    if (t != null && !t.IsAlive) {
                        Fennedor.Common.Logger.FennedorLogger.LogWarn("ThreadPoolExecutor.Cleanup, not alive thread found " + t.ManagedThreadId.ToString());
                        System.Threading.Thread value = null;
                        threadMap.TryRemove(t, out value);
                    }
                }
            }
            catch (Exception e) {
                Fennedor.Common.Logger.FennedorLogger.LogException(e);
            }
            Fennedor.Common.Logger.FennedorLogger.LogInfo("ThreadPoolExecutor.Cleanup after, threadMap count = " + this.threadMap.Count.ToString());
        }
    }
}
