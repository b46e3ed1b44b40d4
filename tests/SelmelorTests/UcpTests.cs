/*
 * Tests the UCP layer: the frames rendered for pager call input, the status poll and the status
 * reply, and an ack and a nack from UcpGatewayListener. They also cover the client's IOException
 * when the peer hangs up, the parser rejecting malformed frames and the two-digit transaction
 * number wrapping. Pager builds each message from a map with keys number, legi, message and styp,
 * tied to a new session.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Fennedor.Client.UCP;
using Fennedor.Common.Context;
using Fennedor.Message.UCP;
using Fennedor.Session.UCP;
using UcpGateway;
using Xunit;

namespace SelmelorTests
{
	public class UcpTests
	{
		private static FennedorUCPPagerMessage Pager(string number, string legi, string text, string styp)
		{
			FennedorMap data = new FennedorMap();
			data.SetValue("number", number);
			data.SetValue("legi", legi);
			data.SetValue("message", text);
			data.SetValue("styp", styp);
			FennedorUCPPagerMessage message = new FennedorUCPPagerMessage();
			message.SetSession(new FennedorUCPSession());
			message.SetData(data);
			return message;
		}

		/// <summary>
		/// The length field counts everything between STX and ETX; the checksum is the low byte of
		/// the byte sum before it.
		/// </summary>
		private static void AssertFramed(string frame)
		{
			Assert.Equal('\u0002', frame[0]);
			Assert.Equal('\u0003', frame[frame.Length - 1]);
			string body = frame.Substring(1, frame.Length - 2);
			// The length is the five characters after the two-digit transaction number and slash,
			// so "01/00041/..." gives 41.
			Assert.Equal(body.Length, int.Parse(body.Substring(3, 5)));
			int sum = 0;
			// The sum runs over UTF-8 bytes, so a multibyte character such as the euro sign adds
			// every one of its bytes.
			foreach (byte b in Encoding.UTF8.GetBytes(body.Substring(0, body.Length - 2)))
			{
				sum += b;
			}
			Assert.Equal((sum & 0xFF).ToString("X2"), body.Substring(body.Length - 2));
		}

		[Fact]
		public void PagerMessageRendersCallInput()
		{
			Assert.Equal("\u000201/00041/O/01/0791234567,1234///2/12D3/BB\u0003", Pager("0791234567", "1234", "12-3", "2").ToString());
			string alphanumeric = Pager("0791", "", "Hi€字", "3").ToString();
			Assert.Contains("/0791///3/48691B653F/", alphanumeric);
			AssertFramed(alphanumeric);
			// Letters in a message of styp 2 make ToString throw; Assert.Throws needs exactly
			// System.Exception, not a subtype.
			Assert.Throws<Exception>(() => Pager("0791", null, "12a", "2").ToString());
		}

		[Fact]
		public void StatusPollAndReplyRenderFrames()
		{
			Assert.Equal("\u000200/00017/O/31//F6\u0003", new FennedorUCPSSMessage().ToString());
			// A fixed timestamp keeps the frame prefix predictable; errors are rendered as fields
			// split by "|", and the second error has no detail text.
			FennedorUCPSSReplyMessage reply = new FennedorUCPSSReplyMessage(new DateTime(2024, 1, 2, 3, 4, 5));
			reply.Add(new FennedorUCPSSError("01", "Gateway", "down"));
			reply.Add(new FennedorUCPSSError("02", "Line"));
			string frame = reply.ToString();
			Assert.StartsWith("\u000200/00088/R/31/A/080/01|02.01.2024 03:04:05|Gateway|down||02|", frame);
			AssertFramed(frame);
		}

		[Fact]
		public void ClientGetsAckAndNackFromGateway()
		{
			int port = TestSupport.FreePort();
			UcpGatewayListener gateway = new UcpGatewayListener();
			gateway.Start(port);
			try
			{
				FennedorUCPClient client = new FennedorUCPClient("127.0.0.1", port, false);
				client.Connect();
				FennedorUCPMessage ack = client.SendAndReceive(Pager("0791234567", "1234", "Alarm", FennedorUCP.STYP_ALPHANUMERIC));
				// An empty call number makes the gateway reply NOK with error 6, "Invalid Call
				// Number".
				FennedorUCPMessage nack = client.SendAndReceive(Pager("", null, "Alarm", FennedorUCP.STYP_ALPHANUMERIC));
				client.Disconnect();
				Assert.True(ack.IsReplyAck());
				Assert.True(nack.IsReplyNOK());
				Assert.Equal(6, nack.GetErrorCode());
				Assert.Equal("Invalid Call Number", nack.GetErrorText());
			}
			finally
			{
				gateway.Stop();
			}
		}

		[Fact]
		public void ClientThrowsWhenTheConnectionCloses()
		{
			TcpListener server = new TcpListener(IPAddress.Loopback, 0);
			server.Start();
			FennedorUCPClient client = new FennedorUCPClient("127.0.0.1", ((IPEndPoint)server.LocalEndpoint).Port, false);
			client.Connect();
			// The server accepts and then closes at once, so the client's next exchange must fail
			// with IOException.
			server.AcceptTcpClient().Close();
			server.Stop();
			Assert.Throws<IOException>(() => client.SendAndReceive(new FennedorUCPSSMessage()));
		}

		/// <summary>
		/// The cases are: no STX, no ETX, and a body cut short before its checksum.
		/// </summary>
		[Theory]
		[InlineData("01/00017/R/31/A//FA\u0003")]
		[InlineData("\u000201/00017/R/31/A//FA")]
		[InlineData("\u000201/00017/R/31\u0003")]
		public void ParserRejectsWhatIsNotAFrame(string text)
		{
			Assert.Throws<FennedorUCPMessageException>(() => new FennedorUCPReplyMessage().Parse(new StringReader(text)));
		}

		[Fact]
		public void TransactionNumberWrapsAfter99()
		{
			FennedorUCPSession session = new FennedorUCPSession();
			// After 98 calls the 99th returns "99", so call n gives n as two digits and the next
			// call wraps to "00".
			for (int i = 1; i < 99; i++)
			{
				session.NextTRNr();
			}
			Assert.Equal("99", session.NextTRNr());
			Assert.Equal("00", session.NextTRNr());
		}
	}
}
