namespace Fennedor.Common.Util
{
	/// <summary>
	/// CRC-16/ANSI: polynomial 0x8005 taken reflected (0xA001), initial value 0, no final XOR.
	/// </summary>
	public static class CRC16ANSI
	{
		/// <summary>
		/// The CRC over the first length bytes of buffer.
		/// </summary>
		public static ushort Compute(byte[] buffer, int length)
		{
			ushort crc = 0;
			for (int i = 0; i < length; i++)
			{
				crc ^= buffer[i];
				for (int j = 0; j < 8; j++)
				{
					crc = (ushort)((crc & 1) != 0 ? (crc >> 1) ^ 0xA001 : crc >> 1);
				}
			}
			return crc;
		}
	}
}
