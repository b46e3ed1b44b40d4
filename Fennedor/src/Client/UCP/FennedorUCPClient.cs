/*
 * Sends one UCP request over a socket connection and reads back one framed reply. Connect creates
 * and opens the socket client once, and Disconnect drops it, so SendAndReceive only works between
 * the two calls. Each exchange first renders the request to a string, raises OnUCPClientEvent,
 * logs it and sends it. It then collects bytes from STX through ETX and decodes them. Finally it
 * raises and logs the response the same way and parses it into a reply message.
 */
using Fennedor.Client.Socket;
using Fennedor.Client.UCP;
using Fennedor.Common.Logger;
using Fennedor.Message.UCP;
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace Fennedor.Client.UCP
{
    public class FennedorUCPClient
    {
        /// <summary>
        /// Each new client starts with this value. Setting SocketTimeout to zero or less later
        /// leaves the socket client's own timeout in place.
        /// </summary>
        public const int DEFAULT_SOCKET_TIMEOUT = 20000;// 20 seconds

        private String host;
        private int port;
        private bool useSsl;

        private int socketTimeout;

        private FennedorSocketClient socketClient;

        public event EventHandler<FennedorUCPClientEventArgs> OnUCPClientEvent;

        public FennedorUCPClient(String host, int port, bool useSsl)
        {
            this.host = host;
            this.port = port;
            this.useSsl = useSsl;
            this.socketTimeout = DEFAULT_SOCKET_TIMEOUT;
        }

        /// <summary>
        /// Does nothing while a socket client exists, so a second call keeps the first connection.
        /// The timeout is copied only here, so changing SocketTimeout afterwards takes effect only
        /// at the next Connect after a Disconnect.
        /// </summary>
        public void Connect()
        {
            if (this.socketClient != null)
            {
                return;
            }

            this.socketClient = new FennedorSocketClient(this.host, this.port, this.useSsl);

            if (this.socketTimeout > 0)
            {
                socketClient.SocketTimeout = this.socketTimeout;
            }

            this.socketClient.Connect();
        }

        public void Disconnect()
        {
            if (this.socketClient == null)
            {
                return;
            }
            this.socketClient.Disconnect();
            // Clearing the field lets a later Connect build a fresh socket client.
            this.socketClient = null;
        }

        public FennedorUCPMessage SendAndReceive(FennedorUCPMessage requestMessage)
        {
            try
            {
                // Rendering the request takes a transaction number from the message's session, so
                // SetSession must have been called on the message first.
                string requestString = requestMessage.ToString();

                if(OnUCPClientEvent != null)
                {
                    OnUCPClientEvent(this, new FennedorUCPClientEventArgs(requestString));
                }
                FennedorLogger.LogInfo("FennedorUCPClient.SendAndReceive, request = " + requestString);

                this.socketClient.Send(requestString);

                int nextByte = 0;
                int numBytes = 0;
                MemoryStream ms = new MemoryStream();
                BinaryWriter bw = new BinaryWriter(ms);

                do
                {
                    nextByte = socketClient.Receive();
                    // The first byte must be STX. Every byte is kept, STX and ETX included, so the
                    // parsed text holds the whole frame.
                    if(numBytes==0 && nextByte!=FennedorUCP.STX)
                    {
                        throw new FennedorUCPClientException("no STX found");
                    }
                    numBytes ++;
                    bw.Write((byte)nextByte);

                } while(nextByte!=FennedorUCP.ETX);

               bw.Flush();
               ms.Flush();
               byte[] data = ms.ToArray();
               
               string responseString = Encoding.UTF7.GetString(data);

               if (OnUCPClientEvent != null)
               {
                   OnUCPClientEvent(this, new FennedorUCPClientEventArgs(responseString));
               }
               FennedorLogger.LogInfo("FennedorUCPClient.SendAndReceive, response = " + responseString);

                // The response is always parsed as a reply message, whatever operation type it
                // carries.
                return ParseMessage(responseString);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        private FennedorUCPMessage ParseMessage(string responseString)
        {
            FennedorUCPReplyMessage ucpReply = new FennedorUCPReplyMessage();
            StringReader replyReader = new StringReader(responseString);
            ucpReply.Parse(replyReader);
            return ucpReply;
        }

        public int SocketTimeout
        {
            get
            {
                return this.socketTimeout;
            }
            set
            {
                this.socketTimeout = value;
            }
        }

    }
}
