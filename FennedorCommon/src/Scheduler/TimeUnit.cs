/*
 * Units for schedule delays, from milliseconds up to years.
 */
namespace Fennedor.Common.Scheduler
{
	public enum TimeUnit
    {
        MILLIS,
        SECONDS,
        MINUTES,
        HOURS,
		DAYS,
		MONTHS,
		YEARS
    }
}
