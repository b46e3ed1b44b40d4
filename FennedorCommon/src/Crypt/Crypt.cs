using System;
using System.Text;
using Fennedor.Common.Util;

namespace Fennedor.Common.Crypt
{
	/// <summary>
	/// Implements a dirt-cheap encryption tool,
	/// do not use it overmuch.
	/// </summary>
	public class Crypt
	{
		/// <summary>
		/// The key encryption bits.
		/// </summary>
		public const byte BIT_KEY = 0xB4;

		/// <summary>
		/// The STX marker
		/// </summary>
		public const char STX = '\x02';

		/// <summary>
		/// The ETX marker
		/// </summary>
		public const char ETX = '\x03';

		/// <summary>
		/// Encode the given string into base 64.
		/// </summary>
		/// <param name="str">the string to convert.</param>
		/// <returns>a base64 string.</returns>
		public static string Encode64(string str)
		{
			//Encoding
			byte[] encbuff = System.Text.Encoding.UTF8.GetBytes(str);
			return Convert.ToBase64String(encbuff);
		}

		/// <summary>
		/// Decode the given base64 encoded string into a string.
		/// </summary>
		/// <param name="str">the base 64 encoded string.</param>
		/// <returns>a utf-8 decoded string.</returns>
		public static string Decode64(string str)
		{
			byte[] data = Convert.FromBase64String(str);
			return System.Text.Encoding.UTF8.GetString(data);
		}

		/// <summary>
		/// Encrypt then Encode64 the string.
		/// </summary>
		/// <param name="str">the string to encrypt then encode.</param>
		/// <returns>the encrypted string.</returns>
		public static string Encrypt64(string str)
		{
			// Encrypt output can hold characters above 0x7F, which UTF-8 encodes as several bytes.
			// Base64 of those bytes lets Decrypt64 restore them exactly.
			return Crypt.Encode64(Encrypt(str));
		}

		/// <summary>
		/// Decode64 then Decrypt the string.
		/// </summary>
		/// <param name="str">the string to decode64 then decrypt.</param>
		/// <returns>the decoded64 and decrypted string, or null in error.</returns>
		public static string Decrypt64(string str)
		{
			// Returns null when the markers or checksum do not match. Invalid Base64 makes
			// FromBase64String throw.
			return Crypt.Decrypt(Crypt.Decode64(str));
		}

		/// <summary>
		/// Encrypt the string into a non-readable format.  
		/// The string will be garbage recognized on the other side.
		/// This method does not simply rely on bit flipping.
		/// </summary>
		/// <param name="str">the string to encrypt.</param>
		/// <returns>the encrypted string.</returns>
		public static string Encrypt(string str)
		{
			//Parameter validation
			if (StringUtil.IsEmptyOrNull(str))
			{
				// Null and empty strings come back unchanged, with no markers or checksum.
				return str;
			}

			//Initial conditions
			int i;
			// Only each character's low byte is changed, by a nibble swap followed by an XOR with
			// BIT_KEY.
			int len = str.Length;
			string res = "";

			//Encrypt the body
			for (i = 0; i < len; i++)
			{
				//Take the character's low byte bits and swap the two halves.
				byte tmp = Crypt.SwitchByteParts((byte)str[i]);

				//Then do the standard encryption
				//to prevent byte stream comparison
				tmp ^= Crypt.BIT_KEY;

				//Add it to the string, with the character's high byte kept as it is
				res += ((char)((str[i] & 0xFF00) | tmp)).ToString();
			}

			//Compute the checksum and add it to the end after the encrypted string
			Crc32 crc = new Crc32();
			// The checksum covers the UTF-8 bytes of the scrambled body. Decrypt checks it over
			// the same bytes before unscrambling.
			uint sum = crc.ComputeChecksum(System.Text.Encoding.UTF8.GetBytes(res));

			// build the string
			StringBuilder crypt = new StringBuilder();
			crypt.Append(STX);
			crypt.Append(res);
			// Each checksum byte, most significant first, becomes one char from 0 to 255. The
			// result is STX, body, four checksum chars, ETX, so its length is the body length plus
			// 6.
			char c1 = (char)((sum >> 24) & 0xFF);
			char c2 = (char)((sum >> 16) & 0xFF);
			char c3 = (char)((sum >> 8) & 0xFF);
			char c4 = (char)(sum & 0xFF);
			crypt.Append(c1);
			crypt.Append(c2);
			crypt.Append(c3);
			crypt.Append(c4);
			crypt.Append(ETX);
			return crypt.ToString();
		}

		/// <summary>
		/// Decrypt the given string, only assumes valid
		/// encrypted strings are given.
		/// </summary>
		/// <param name="str">the string to decrypt.</param>
		/// <returns>the decrypted string.</returns>
		public static string Decrypt(string str)
		{
			//Parameter validation
			if (StringUtil.IsEmptyOrNull(str))
			{
				return str;
			}

			//Initial conditions
			int i;
			// With that layout the body is len - 6 chars, so input of one to five characters makes
			// the body Substring below throw.
			int len = str.Length;

			//Start marker
			if (str[0] != STX)
			{
				return null;
			}

			//End marker
			if (str[len - 1] != ETX)
			{
				return null;
			}

			//Strip off the byte stream.
			string orgStr = str.Substring(1, len - 6);
			int orgLen = orgStr.Length;

			//Pull out the checksum
			string sumString = str.Substring(len - 5, 4);
			uint s1 = (uint)sumString[0];
			uint s2 = (uint)sumString[1];
			uint s3 = (uint)sumString[2];
			uint s4 = (uint)sumString[3];
			// Reassembles the four chars in the order Encrypt wrote them.
			uint sum = (s1 << 24) + (s2 << 16) + (s3 << 8) + (s4 << 0);

			//Decrypt the body
			string res = "";
			// The XOR and the nibble swap are each their own inverse, so applying them in reverse
			// order restores the low byte.
			for (i = 0; i < orgLen; i++)
			{
				//Add the key back to the string
				byte tmp = (byte)(orgStr[i] ^ Crypt.BIT_KEY);

				//Take the character bits and swap the two halves.
				tmp = Crypt.SwitchByteParts(tmp);

				//Add it to the string, with the character's high byte kept as it is
				res += ((char)((orgStr[i] & 0xFF00) | tmp)).ToString();
			}

			//Compute the checksum over the encrypted body
			Crc32 crc = new Crc32();
			uint crcSum = crc.ComputeChecksum(System.Text.Encoding.UTF8.GetBytes(orgStr));

			//See if the sum matched
			if (crcSum != sum)
			{
				return null;
			}

			//Return the decrypted string.
			return res;
		}

		#region Utility Functions

		/// <summary>
		/// Swap the high and low nibbles in the given
		/// byte value.
		/// </summary>
		/// <param name="b"></param>
		/// <returns></returns>
		public static byte SwitchByteParts(byte b)
		{
			//Compute the high and low nibbles
			byte lon = (byte)(b & 0xf);
			// Example: 0x4A becomes 0xA4, and swapping twice gives back the input.
			byte hin = (byte)((b & 0xf0) >> 4);

			//Recombine the bits
			return (byte)(hin | (lon << 4));
		}

		/// <summary>
		/// Perform the unsigned shift right when used to shift
		/// an unsigned 32 bit value.
		/// </summary>
		/// <param name="a">the unsigned value to shift.</param>
		/// <param name="b">the number of bits to shift by.</param>
		/// <returns>the result > 0</returns>
		public static byte uRShift(byte a, int b)
		{
			//Zero fill
			uint val = 0x80000000;
			if ((val & a) > 0)
			{
				a >>= 1;
				a = (byte)(a & ~val);
				a = (byte)(a | 0x40000000);
				a >>= (b - 1);
			}
			else
			{
				a >>= b;
			}
			return a;
		}

		#endregion
	}
}
