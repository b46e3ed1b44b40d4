/*
 * Converts a signed count and a TimeUnit into a TimeSpan, SQL interval text, display text or a
 * whole number of seconds. ScheduledExecutor reads TimeSpan to build timer delays and periods.
 * Both fields are set only in the constructor and no member changes them, so every conversion of
 * one instance gives the same result.
 */
using System;

namespace Fennedor.Common.Scheduler {
    /// <summary>
    /// Pairs an int with a TimeUnit. Months count as 30 days and years as 365.
    /// </summary>
    public class TimeInterval {

        private TimeUnit timeUnit;
        private int value;

        /// <summary>
        /// Neither argument is checked. A negative count gives a negative span, and an undefined
        /// enum value falls to the default branches.
        /// </summary>
        public TimeInterval(int value, TimeUnit timeUnit) {
            this.timeUnit = timeUnit;
            this.value = value;
        }

        public TimeUnit TimeUnit { get { return timeUnit; } }
        public int Value { get { return this.value; } }
        public TimeSpan TimeSpan {
            get {
                switch (this.timeUnit) {
                    case TimeUnit.MILLIS:
                        // Unknown units are handled like MILLIS here, in ToSQLString and in
                        // GetSeconds.
                        return new TimeSpan(0, 0, 0, 0, this.value);
                    case TimeUnit.SECONDS:
                        // The arguments are days, hours, minutes and seconds. TimeSpan normalises
                        // them, so 90 seconds becomes 00:01:30.
                        return new TimeSpan(0, 0, 0, this.value);
                    case TimeUnit.MINUTES:
                        // This three-argument form takes hours, minutes and seconds, so the value
                        // lands in the minutes slot. For example, 90 minutes becomes 01:30:00.
                        return new TimeSpan(0, this.value, 0);
                    case TimeUnit.HOURS:
                        return new TimeSpan(this.value, 0, 0);
                    case TimeUnit.DAYS:
                        return new TimeSpan(this.value, 0, 0, 0);
                    case TimeUnit.MONTHS:
                        // If the resulting span lies outside TimeSpan's range, the constructor
                        // throws ArgumentOutOfRangeException.
                        return new TimeSpan(this.value * 30, 0, 0, 0);
                    case TimeUnit.YEARS:
                        return new TimeSpan(this.value * 365, 0, 0, 0);
                    default:
                        return new TimeSpan(0, 0, 0, 0, this.value);
                }
            }
        }
        /// <summary>
        /// Returns the count and a singular unit keyword, such as "3 DAY", ready to follow an
        /// INTERVAL keyword.
        /// </summary>
        public string ToSQLString() {
            switch (this.timeUnit) {
                case TimeUnit.MILLIS:
                    // SQL has no millisecond unit, so 5 ms prints as "5000 MICROSECOND".
                    return ((long)this.value * 1000).ToString() + " MICROSECOND";
                case TimeUnit.SECONDS:
                    return this.value.ToString() + " SECOND";
                case TimeUnit.MINUTES:
                    return this.value.ToString() + " MINUTE";
                case TimeUnit.HOURS:
                    return this.value.ToString() + " HOUR";
                case TimeUnit.DAYS:
                    return this.value.ToString() + " DAY";
                case TimeUnit.MONTHS:
                    return this.value.ToString() + " MONTH";
                case TimeUnit.YEARS:
                    return this.value.ToString() + " YEAR";
                default:
                    return ((long)this.value * 1000).ToString() + " MICROSECOND";
            }
        }
    
        /// <summary>
        /// The unit word is always plural, so a value of 1 prints as "1 Seconds".
        /// </summary>
        public override string ToString() {
            switch (this.timeUnit) {
                case TimeUnit.MILLIS:
                    return this.value.ToString() + " Milliseconds";
                case TimeUnit.SECONDS:
                    return this.value.ToString() + " Seconds";
                case TimeUnit.MINUTES:
                    return this.value.ToString() + " Minutes";
                case TimeUnit.HOURS:
                    return this.value.ToString() + " Hours";
                case TimeUnit.DAYS:
                    return this.value.ToString() + " Days";
                case TimeUnit.MONTHS:
                    return this.value.ToString() + " Months";
                case TimeUnit.YEARS:
                    return this.value.ToString() + " Years";
                default:
                    return this.value.ToString() + " Milliseconds";
            }
        }
        /// <summary>
        /// MILLIS divides as integers, so 1999 ms gives 1 second.
        /// </summary>
        public long GetSeconds() {
            switch (this.timeUnit) {
                case TimeUnit.MILLIS:
                    return this.value / 1000;
                case TimeUnit.SECONDS:
                    return this.value;
                case TimeUnit.MINUTES:
                    // These products are computed in int before widening to long. DAYS overflows
                    // above 24855 and MONTHS above 828. Only YEARS casts to long first.
                    return this.value * 60;
                case TimeUnit.HOURS:
                    // For example, 2 hours gives 2 * 60 * 60 = 7200 seconds.
                    return this.value * 60 * 60;
                case TimeUnit.DAYS:
                    return this.value * 60 * 60 * 24;
                case TimeUnit.MONTHS:
                    return this.value * 60 * 60 * 24 * 30;
                case TimeUnit.YEARS:
                    // For example, 1 year gives 60 * 60 * 24 * 365 = 31536000 seconds. This agrees
                    // with the 365-day span that TimeSpan uses.
                    return (long)this.value * 60 * 60 * 24 * 365;
                default:
                    return this.value / 1000;
            }
        }
    }
}
