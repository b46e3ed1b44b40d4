/*
 * Static helpers that read the clock, shift dates by whole days, convert between DateTime and
 * millisecond counts since midnight 1970-01-01, format dates as fixed strings, and parse text
 * through a chain of formats. Each method stands alone and they share no state.
 * GetTimestampMillisDateTimeAsString builds on GetTimestampMillisDateTime, and Parse writes to
 * FennedorLogger only when all of its attempts fail.
 */
using System;

using Fennedor.Common.Logger;

namespace Fennedor.Common.Util
{
    public class DateTimeUtil
    {
        public static DateTime GetCurrentDateTimeUTC() {
          return DateTime.UtcNow;
        }

        public static DateTime GetCurrentDateTime()
        {
            return DateTime.Now;
        }

        public static DateTime GetPreviousDateTime(DateTime dateTime)
        {
            return dateTime.AddDays(-1);
        }

        public static DateTime GetNextDateTime(DateTime dateTime)
        {
            return dateTime.AddDays(1);
        }
        public static bool IsToday(DateTime dateTime)
        {
            // Both sides are cut to the local calendar date. The Kind of dateTime is ignored, so a
            // UTC value is compared as though it were local.
            return (DateTime.Now.Date == dateTime.Date);
        }

        public static bool IsSameDay(DateTime leftDateTime, DateTime rightDateTime)
        {
            return (leftDateTime.Date == rightDateTime.Date);
        }

        public static long GetCurrentTimeMillis() {
              // The epoch has no Kind, and subtraction compares raw ticks, so the count follows
              // local wall-clock time. It differs from GetCurrentTimeUTCMillis by the local UTC
              // offset.
              TimeSpan t = DateTime.Now - new DateTime(1970, 1, 1);
              return (long)t.TotalMilliseconds;
        }

        /** UTC */
        public static long GetCurrentTimeUTCMillis()
        {
            TimeSpan t = DateTime.UtcNow - new DateTime(1970, 1, 1);
            return (long)t.TotalMilliseconds;
        }

        public static long GetTimeMillis(DateTime dateTime)
        {
            // The ticks of dateTime are used whatever its Kind, so the result follows whatever
            // clock dateTime was taken from.
            TimeSpan t = dateTime - new DateTime(1970, 1, 1);
            return (long)t.TotalMilliseconds;
        }

        public static DateTime GetTimestampMillisDateTime(long ts)
        {
            // https://stackoverflow.com/questions/249760/how-can-i-convert-a-unix-timestamp-to-datetime-and-vice-versa
            DateTime dateTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            // ts is read as milliseconds after midnight 1970-01-01 UTC. For example, 86400000
            // gives midnight of 1970-01-02 UTC, which the next line shifts by the local offset.
            dateTime = dateTime.AddMilliseconds(ts);
            return dateTime.ToLocalTime();
        }

        public static string GetTimestampMillisDateTimeAsString(long ts)
        {
            // The date shown is the local one, so near midnight UTC it can fall on the day before
            // or after the UTC date.
            return GetTimestampMillisDateTime(ts).ToString("yyyy-MM-dd");
        }

        public static string GetISODateAsString(DateTime dateTime)
        {
            return dateTime.ToString("yyyy-MM-dd");
        }

        public static string GetISOTimeAsString(DateTime dateTime)
        {
            return dateTime.ToString("HH:mm:ss");
        }

        public static string GetISODateTimeAsString(DateTime dateTime)
        {
            return dateTime.ToString("yyyy-MM-ddTHH:mm:ss");
        }

        public static string GetDateTimeAsString(DateTime dateTime)
        {
            return dateTime.ToString("dd.MM.yyyy HH:mm:ss");
        }

        public static string GetDateTimeAsString(DateTime dateTime, string format)
        {
            return dateTime.ToString(format);
        }

        public static DateTime Parse(string s)
        {
            // Formats are tried from most to least precise, and the first match wins. Input with
            // hours and minutes but no seconds fails the first pattern and is taken by the second.
            // A null provider means the current culture.
            try
            {
                return DateTime.ParseExact(s, "dd.MM.yyyy HH:mm:ss", null);
            }
            catch (Exception) { }
            try
            {
                return DateTime.ParseExact(s, "dd.MM.yyyy HH:mm", null);
            }
            catch (Exception) { }
            try
            {
                return DateTime.ParseExact(s, "dd.MM.yyyy", null);
            }
            catch (Exception) { }
            try
            {
                // This is the last attempt: culture-dependent free-form parsing. If it fails, the
                // error is logged and the exception is thrown again to the caller.
                return DateTime.Parse(s);
            }
            catch (Exception ex)
            {
                FennedorLogger.LogError("Invalid Date Format s = " + s);
                FennedorLogger.LogException(ex);
                throw ex;
            }
        }
    }
}
