/*
 * Times named steps for each thread. Creating a PerformancePoint makes it the current one for the
 * calling thread. Begin and End stamp UTC milliseconds on a Point stored under a key, and Log
 * writes each key's duration between banner lines. One static switch, shared by all threads, turns
 * Begin, End and Log into no-ops while off. Clear empties the thread's current map and detaches
 * it.
 */
using Fennedor.Common.Context;
using Fennedor.Common.Util;
using System.Threading;

namespace Fennedor.Common.Logger
{
    public class PerformancePoint
    {

        /// <summary>
        /// One timed interval; end stays -1 until End is called.
        /// </summary>
        public class Point
        {
            private long begin;

            private long end;

            public Point()
            {
                this.begin = DateTimeUtil.GetCurrentTimeUTCMillis();
                this.end = -1;
            }

            public void End()
            {
                this.end = DateTimeUtil.GetCurrentTimeUTCMillis();
            }

            public long GetDuration()
            {
                // An interval that was begun but never ended reports -1 instead of a meaningless
                // span.
                if (this.end < 1)
                {
                    return -1;
                }
                return (this.end - this.begin);
            }
        }

        /// <summary>
        /// Each thread sees only the instance it constructed last; other threads get null from
        /// GetCurrentPerformancePoint until they construct their own.
        /// </summary>
        private static readonly ThreadLocal<PerformancePoint> threadScope = new ThreadLocal<PerformancePoint>();


        /// <summary>
        /// Static, so switching it affects every thread and every instance at once.
        /// </summary>
        private static bool on;
        
        private FennedorLinkedMap pointMap;

        public PerformancePoint()
        {
            this.pointMap = new FennedorLinkedMap();
            // The newest instance replaces any earlier one for this thread.
            PerformancePoint.threadScope.Value = this;
        }

        public static PerformancePoint GetCurrentPerformancePoint()
        {
            return PerformancePoint.threadScope.Value;
        }

        public int GetSize()
        {
            return this.pointMap.Count;
        }

        public void Begin(string key)
        {
            if (!PerformancePoint.IsOn())
            {
                return;
            }
            // Add with a key already present follows FennedorLinkedMap's rules, so reusing a key within
            // one scope is not shown to be supported.
            this.pointMap.Add(key, new PerformancePoint.Point());
        }

        public void End(string key)
        {
            if (!PerformancePoint.IsOn())
            {
                return;
            }
            PerformancePoint.Point point = (PerformancePoint.Point)this.pointMap.GetValue(key);
            // Ending a key that was never begun, or that was begun while switched off, is ignored.
            if (point == null)
            {
                return;
            }
            point.End();
        }

        public static void Clear()
        {
            PerformancePoint performancePoint = PerformancePoint.GetCurrentPerformancePoint();
            if (performancePoint != null)
            {
                performancePoint.pointMap.Clear();
                // After this, GetCurrentPerformancePoint on this thread returns null until a new
                // instance is made.
                PerformancePoint.threadScope.Value = null;
            }
        }

        public void Log(LogLevel level, FennedorLogHandler logHandler)
        {
            if (!logHandler.IsLogLevel(level))
            {
                return;
            }
            if (!PerformancePoint.IsOn())
            {
                return;
            }
            object[] linkedKeys = this.pointMap.GetLinkedKeys();
            logHandler.LogPerformance(level, ";;++++++++++++++++ begin performance log +++++++++++++++++;");
            foreach (string key in linkedKeys)
            {
                PerformancePoint.Point point = (PerformancePoint.Point)this.pointMap.GetValue(key);
                // Each line reads ";duration;key", for example ";250;load" for a step that took
                // 250 ms, or ";-1;load" if End was never called.
                logHandler.LogPerformance(level, ";" + point.GetDuration().ToString() + ";" + key);
            }
            logHandler.LogPerformance(level, ";;++++++++++++++++ end performance log +++++++++++++++++;");
        }

        public static void SetOn(bool on)
        {
            PerformancePoint.on = on;
        }
        public static bool IsOn()
        {
            return on;
        }
    }
}
