/*
 * Checks that Crypt round-trips text, including non-ASCII text through the 64 variants, and that
 * it rejects a changed cipher text. It also checks that the checksum classes give the expected
 * values for "123456789".
 */
using System.Text;
using Fennedor.Common.Context;
using Fennedor.Common.Crypt;
using Fennedor.Common.Util;
using Xunit;

namespace SelmelorTests
{
	public class CryptTests
	{
		[Fact]
		public void CryptRoundTripsAndChecksumsMatchTheirCheckValues()
		{
			string secret = Crypt.Encrypt("pager 1234");
			Assert.NotEqual("pager 1234", secret);
			Assert.Equal("pager 1234", Crypt.Decrypt(secret));
			Assert.Equal("pager 1234", Crypt.Decrypt64(Crypt.Encrypt64("pager 1234")));
			Assert.Equal("€uro été", Crypt.Decrypt64(Crypt.Encrypt64("€uro été")));
			// Flipping the low bit of the fourth character must make Decrypt return null.
			Assert.Null(Crypt.Decrypt(secret.Substring(0, 3) + (char)(secret[3] ^ 1) + secret.Substring(4)));

			byte[] check = Encoding.ASCII.GetBytes("123456789");
			Assert.Equal(0xCBF43926u, new Crc32().ComputeChecksum(check));
			Assert.Equal(0x7C, Crc8.ComputeChecksum(check));
			Assert.Equal(0xBB3D, CRC16ANSI.Compute(check, check.Length));
			// Each part takes three digits: 1*1000000 + 2*1000 + 3 = 1002003.
			Assert.Equal(1002003, new FennedorVersion("1.2.3").Code);
		}
	}
}
