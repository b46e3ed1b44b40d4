/*
 * Shared read-only values: a backslash path separator and its string form, a CRLF line ending, the
 * log lock timeout and file extension, a command delay, the session key for stored form values and
 * the HTTP pool size.
 */
namespace Fennedor.Common.Context
{
    public sealed class FennedorConstants
    {
        public static readonly char DIRECTORY_SEPARATOR = '\\';
        public static readonly string DIRECTORY_SEPARATOR_S = "" + DIRECTORY_SEPARATOR;

        public static readonly string NEWLINE_CHAR = "\r\n";

        public static readonly int LOG_LOCK_TIMEOUT_MS = 2500;

        public static readonly string LOGFILE_EXTENSION = ".log";

        // command delay
        public static readonly long COMMAND_EXECUTE_DELAY_MILLIS = 5000;

        public static readonly string SESSION_FORM_VALUES = "session.form.values";

        public static readonly int DEFAULT_HTTP_MAX_THREADS = 100;
    }
}
