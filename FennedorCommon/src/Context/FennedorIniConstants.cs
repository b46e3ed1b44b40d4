/*
 * Fixed names and defaults for the INI configuration: section names for logging and the database,
 * logging defaults, SQL Server connection-string templates and an anonymous tester identity.
 */
using System;

using Fennedor.Common.Logger;

namespace Fennedor.Common.Context
{
    public sealed class FennedorIniConstants
    {
        private FennedorIniConstants()
        {
        }

        public static readonly String USERID_ANONYMOUS_TESTER = "tester";

        public static readonly String PASSWD_ANONYMOUS_TESTER = "anonymous";

        public static readonly String Fennedor_INIFILE_SECTION_LOG = "Log";

        public static readonly String Fennedor_INIFILE_SECTION_Fennedor_DB = "Fennedor Database";

        public static readonly uint Fennedor_DEFAULT_LOG_RETENTION_DAYS = 60;
        public static readonly String Fennedor_DEFAULT_LOG_DATETIME = "UTC";


        /// <summary>
        /// In this template the first %s sits in Data Source and the second in Initial Catalog; one
        /// of the next two fragments then adds either integrated Windows authentication or a user
        /// name and password.
        /// </summary>
        public static readonly String SQL_SERVERCONNECTION_STRING = "Data Source=%s,1433; Network Library=DBMSSOCN; Initial Catalog=%s; Provider=SQLOLEDB.1; Persist Security Info=False; Use Procedure for Prepare=1; Auto Translate=True; Packet Size=4096; Use Encryption for Data=False; Tag with column collation when possible=False";
        public static readonly String SQL_SERVERCONNECTION_STRING_IS = "Integrated Security=SSPI";
        public static readonly String SQL_SERVERCONNECTION_STRING_SQLLOGIN = "User ID=%s; Password=%s";

        public static readonly LogLevel COMMON_LOG_LEVEL = LogLevel.INFORMATION;

        #region STATIC_METHODS

        /// <summary>
        /// Kilobytes: 16 * 1024 = 16384 KB, which InternalInitContext turns into 16777216 bytes by
        /// multiplying by 1024.
        /// </summary>
        public static readonly int LOGFILE_MAXSIZE_KB = 16 * 1024;

        #endregion
    }
}
