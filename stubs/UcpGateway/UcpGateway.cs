// Stand-in for the pager/SMS centre that Fennedor's UCP client talks to (UCP over TCP).
// It listens on 127.0.0.1:PORT, checks each STX ... ETX frame (length field, checksum as the low
// byte of the byte sum in two upper-case hex digits, operation) and answers a result frame: ACK
// for a well-formed call input (01) or status poll (31), NACK with the error code otherwise
// (01 checksum, 02 syntax, 03 unsupported operation, 06 no call number). It prints what it accepted.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace UcpGateway
{
    /// <summary>
    /// Unlike a real UCP short message centre, this one acknowledges only operation 01 (call input)
    /// and 31, and answers every other operation with NACK 03. It listens only on the loopback
    /// address, and it keeps or forwards nothing: an accepted call is just printed to the console.
    /// </summary>
    public class UcpGatewayListener
    {
        // GSM 03.38 default alphabet by code (0x1B is the escape), and the escaped table.
        private const string GSM = "@£$¥èéùìòÇ\nØø\rÅåΔ_ΦΓΛΩΠΨΣΘΞ\u001BÆæßÉ !\"#¤%&'()*+,-./0123456789:;<=>?"
            + "¡ABCDEFGHIJKLMNOPQRSTUVWXYZÄÖÑÜ§¿abcdefghijklmnopqrstuvwxyzäöñüà";
        private const string GSM_ESCAPED_CODES = "\u0014\u0028\u0029\u002F\u003C\u003D\u003E\u0040\u0065";
        private const string GSM_ESCAPED = "^{}\\[~]|€";
        // Numeric message digits: 0-9, B = U, C = space, D = minus, E = [, F = ].
        private const string NUMERIC_CODES = "0123456789BCDEF";
        private const string NUMERIC_CHARS = "0123456789U -[]";

        private TcpListener listener;

        public void Start(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Stop();
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    NetworkStream stream = client.GetStream();
                    MemoryStream frame = null;
                    int b;
                    while ((b = stream.ReadByte()) >= 0)
                    {
                        if (b == 2)
                        {
                            frame = new MemoryStream();
                        }
                        else if (b == 3 && frame != null)
                        {
                            byte[] reply = Encoding.ASCII.GetBytes(Answer(frame.ToArray()));
                            stream.Write(reply, 0, reply.Length);
                            frame = null;
                        }
                        else if (frame != null)
                        {
                            frame.WriteByte((byte)b);
                        }
                    }
                }
                catch (IOException) { }
            }
        }

        /// <summary>The result frame for one frame's bytes between STX and ETX.</summary>
        private static string Answer(byte[] body)
        {
            string[] f = Encoding.UTF8.GetString(body).Split('/');
            string trn = f.Length > 0 && IsDigits(f[0], 2) ? f[0] : "00";
            string ot = f.Length > 3 && IsDigits(f[3], 2) ? f[3] : "01";
            if (f.Length < 6 || trn != f[0] || ot != f[3] || !IsDigits(f[1], 5) || f[f.Length - 1].Length != 2)
            {
                return Nack(trn, ot, "02", "syntax error");
            }
            if (CheckSum(body, body.Length - 2) != f[f.Length - 1])
            {
                return Nack(trn, ot, "01", "checksum error");
            }
            if (int.Parse(f[1]) != body.Length)
            {
                return Nack(trn, ot, "02", "length field " + f[1] + " but " + body.Length + " characters");
            }
            if (f[2] != "O" || (ot != "01" && ot != "31"))
            {
                return Nack(trn, ot, "03", "operation not supported");
            }
            if (ot == "31")
            {
                Console.WriteLine("status poll " + trn);
                return Result(trn, ot, "A/");
            }
            // Call input: AdC (number[,legi]) / OAdC / AC / MT / Msg
            if (f.Length != 10)
            {
                return Nack(trn, ot, "02", "call input needs 5 fields");
            }
            string[] adc = f[4].Split(',');
            if (adc[0].Length == 0)
            {
                return Nack(trn, ot, "06", "no call number");
            }
            string text = f[7] == "2" ? DecodeNumeric(f[8]) : f[7] == "3" ? DecodeAlphanumeric(f[8]) : null;
            if (text == null)
            {
                return Nack(trn, ot, "02", "bad message type or text");
            }
            Console.WriteLine("call input " + trn + ": number=" + adc[0] + " legi=" + (adc.Length > 1 ? adc[1] : "") + " text=" + text);
            // The acknowledgement carries the call number and the gateway's own local time. A real
            // centre would store the message and deliver it on; here nothing follows.
            return Result(trn, ot, "A/" + adc[0] + ":" + DateTime.Now.ToString("ddMMyyHHmmss"));
        }

        private static string DecodeNumeric(string digits)
        {
            StringBuilder text = new StringBuilder();
            foreach (char c in digits)
            {
                int i = NUMERIC_CODES.IndexOf(c);
                if (i < 0)
                {
                    return null;
                }
                text.Append(NUMERIC_CHARS[i]);
            }
            return text.ToString();
        }

        private static string DecodeAlphanumeric(string hex)
        {
            StringBuilder text = new StringBuilder();
            for (int i = 0; i < hex.Length; i += 2)
            {
                int code = HexAt(hex, i);
                if (code < 0 || code > 0x7F)
                {
                    return null;
                }
                int escaped = code == 0x1B ? GSM_ESCAPED_CODES.IndexOf((char)HexAt(hex, i + 2)) : -1;
                if (escaped >= 0)
                {
                    text.Append(GSM_ESCAPED[escaped]);
                    i += 2;
                }
                else
                {
                    text.Append(GSM[code]);
                }
            }
            return text.ToString();
        }

        /// <summary>The two hex digits at index as a number, -1 when there are none.</summary>
        private static int HexAt(string hex, int index)
        {
            int value;
            if (index + 2 > hex.Length || !int.TryParse(hex.Substring(index, 2), System.Globalization.NumberStyles.AllowHexSpecifier, null, out value))
            {
                return -1;
            }
            return value;
        }

        private static string Nack(string trn, string ot, string errorCode, string text)
        {
            return Result(trn, ot, "N/" + errorCode + "/" + text);
        }

        /// <summary>A result frame: TRN/LEN/R/OT/data/checksum, LEN counting everything between STX and ETX.</summary>
        private static string Result(string trn, string ot, string data)
        {
            string tail = "/R/" + ot + "/" + data + "/";
            int length = trn.Length + 6 + tail.Length + 2;
            string s = trn + "/" + length.ToString("00000") + tail;
            byte[] bytes = Encoding.ASCII.GetBytes(s);
            return "\u0002" + s + CheckSum(bytes, bytes.Length) + "\u0003";
        }

        private static string CheckSum(byte[] bytes, int count)
        {
            int sum = 0;
            for (int i = 0; i < count; i++)
            {
                sum += bytes[i];
            }
            return (sum & 0xFF).ToString("X2");
        }

        private static bool IsDigits(string s, int count)
        {
            if (s.Length != count)
            {
                return false;
            }
            foreach (char c in s)
            {
                if (c < '0' || c > '9')
                {
                    return false;
                }
            }
            return true;
        }
    }

    public static class Program
    {
        public static int Main(string[] args)
        {
            int port;
            if (args.Length != 1 || !int.TryParse(args[0], out port))
            {
                Console.Error.WriteLine("usage: mono UcpGateway.exe PORT");
                return 1;
            }
            new UcpGatewayListener().Start(port);
            Console.WriteLine("UCP gateway listening on 127.0.0.1:" + port);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
