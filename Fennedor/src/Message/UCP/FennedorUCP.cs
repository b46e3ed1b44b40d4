using System;

namespace Fennedor.Message.UCP
{
    /// <summary>
    /// Constants of the UCP protocol: frame characters, operations, operation types, message types
    /// and the gateway's authentication flags.
    /// </summary>
    public static class FennedorUCP
    {
        public const char STX = (char)2;
        public const char ETX = (char)3;
        public const char SEPARATOR = '/';

        public const String OPERATION = "O";
        public const String REPLY = "R";
        public const String ACK = "A";

        /// <summary>
        /// Call input; its message type is 2 (numeric) or 3 (alphanumeric).
        /// </summary>
        public const String OTYP_MSG = "01";

        /// <summary>
        /// Alert operation, used as the status poll.
        /// </summary>
        public const String OTYP_SS = "31";

        public const String STYP_ALPHANUMERIC = "3";

        public const String Auth = "1";
        public const String NoAuth = "0";
    }
}
