using System;
using System.Text;

namespace Fennedor.Common.Crypt
{
	/// <summary>
	/// Implements an 32-bit Cyclic Redundancy Checksum per the
	/// definition provided in the IEEE definition of Crc32 for ZIP files.
	/// </summary>
	public class Crc32
	{
		/// <summary>
		/// Table storage for fast bytes computing
		/// of permutation space.
		/// </summary>
		private UInt32[] table;

		/// <summary>
		/// Compute the Crc32 over the byte array.
		/// </summary>
		/// <param name="bytes">the source bytes array.</param>
		/// <returns>the unsigned 32 checksum.</returns>
		public UInt32 ComputeChecksum(byte[] bytes)
		{
			//Initialize with the maximum size
			UInt32 crc = 0xffffffff;

			//Run through each byte
			for (int i = 0; i < bytes.Length; i++)
			{
				// Table-driven reflected CRC: the low byte of the running value, XORed with the
				// input byte, picks the table entry. An empty array gives 0, and the standard
				// check value for "123456789" is 0xCBF43926.
				byte key = (byte)((crc & 0xFF) ^ bytes[i]);
				crc = ((crc >> 8) ^ table[key]);
			}

			//final post-processing
			return ~crc;
		}

		/// <summary>
		/// Convert the int checksum into bytes.
		/// </summary>
		/// <param name="bytes">the byte arrays to compute the checksum.</param>
		/// <returns>the checksum as bytes.</returns>
		public byte[] ComputeChecksumBytes(byte[] bytes)
		{
			//Do the conversation using the BitConverter
			return BitConverter.GetBytes(this.ComputeChecksum(bytes));
		}

		/// <summary>
		/// Construct the CRC32 permutation table.
		/// </summary>
		public Crc32()
		{
			// Reflected form of the IEEE polynomial. Each entry is the CRC of its index byte after
			// eight shift steps.
			UInt32 poly = 0xedb88320;
			this.table = new UInt32[256];
			UInt32 temp = 0;
			for (UInt32 i = 0; i < table.Length; ++i)
			{
				temp = i;
				for (int j = 8; j > 0; --j)
				{
					if ((temp & 1) == 1)
					{
						temp = ((temp >> 1) ^ poly);
					}
					else
					{
						temp >>= 1;
					}
				}
				table[i] = temp;
			}
		}
	}
}
