using System;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Text;

namespace Fennedor.Client.Socket
{
    /// <summary>
    /// One TCP connection, optionally wrapped in SSL, that sends strings and reads single bytes.
    /// </summary>
    public class FennedorSocketClient
    {
        private string host;
        private int port;
        private bool useSsl;
        private int socketTimeout;

        private TcpClient tcpClient;
        private Stream stream;

        public FennedorSocketClient(string host, int port, bool useSsl)
        {
            this.host = host;
            this.port = port;
            this.useSsl = useSsl;
        }

        public void Connect()
        {
            this.tcpClient = new TcpClient();
            this.tcpClient.ReceiveTimeout = this.socketTimeout;
            this.tcpClient.SendTimeout = this.socketTimeout;
            this.tcpClient.Connect(this.host, this.port);
            this.stream = this.tcpClient.GetStream();
            if (this.useSsl)
            {
                SslStream sslStream = new SslStream(this.stream);
                sslStream.AuthenticateAsClient(this.host);
                this.stream = sslStream;
            }
        }

        public void Disconnect()
        {
            this.stream.Close();
            this.tcpClient.Close();
        }

        /// <summary>
        /// Writes the string as UTF-8, the encoding the checksum is taken over.
        /// </summary>
        public void Send(string s)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(s);
            this.stream.Write(bytes, 0, bytes.Length);
            this.stream.Flush();
        }

        /// <summary>
        /// The next byte; throws when the connection is closed or the read times out.
        /// </summary>
        public int Receive()
        {
            int b = this.stream.ReadByte();
            if (b < 0)
            {
                throw new IOException("connection closed by " + this.host + ":" + this.port);
            }
            return b;
        }

        /// <summary>
        /// Read and write timeout in milliseconds (0 waits forever); applied on Connect.
        /// </summary>
        public int SocketTimeout
        {
            get { return this.socketTimeout; }
            set { this.socketTimeout = value; }
        }
    }
}
