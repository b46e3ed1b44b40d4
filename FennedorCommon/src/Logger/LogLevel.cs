namespace Fennedor.Common.Logger
{
	/// <summary>
	/// Lower values are more severe; ERROR and EXCEPTION share 3, and TRACE, the most verbose, is 10.
	/// </summary>
	public enum LogLevel
	{
        FATAL = 1,
        FATALERROR = 2,
		ERROR = 3,
		EXCEPTION = 3,
		ERRORWARNING = 4,
		WARNING = 5,
		WARNINGINFORMATION = 6,
		INFORMATION = 7,
        INFORMATIONDEBUG = 8,
		DEBUG = 9,
		TRACE = 10
	}
}
