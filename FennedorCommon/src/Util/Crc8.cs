/*
 * Computes a table-driven 8-bit CRC with polynomial 0xD5, starting value 0xFF and no final XOR.
 * The static constructor builds the table once, and every later checksum call looks bytes up in
 * it.
 */
namespace Fennedor.Common.Util 
{
    public static class Crc8
    {
	        static byte[] table;
        const byte poly = 0xd5;
		
        public static byte ComputeChecksum(byte[] bytes)
        {
			return ComputeChecksum(bytes, 0, bytes.Length);
		}
  
        public static byte ComputeChecksum(byte[] bytes, int offset, int length)
        {
			byte crc = 0xFF;
			
			// For a null array, a negative offset, or a range past the array's end, no bytes are
			// processed and 0xFF is returned unchanged.
			if((bytes != null) && ((offset >= 0) && (bytes.Length >= offset+length)))
			{
				for(int i = offset; i < offset+length; ++i)
				{
					crc = table[crc ^ bytes[i] & 0xFF];
				}
			}
			return crc;
		}
        static Crc8()
        {
            table = new byte[256];
            
            // Each entry is the byte shifted through eight MSB-first rounds. For example, i = 1
            // reaches 0x80 after seven shifts, and the eighth gives 0x100 ^ 0xD5, so table[1] =
            // 0xD5.
            for (int i = 0; i < 256; ++i)
            {
                int temp = i;
                for (int j = 0; j < 8; ++j)
                {
                    if ((temp & 0x80) != 0)
                    {
                        temp = (temp << 1) ^ poly;
                    }
                    else
                    {
                        temp <<= 1;
                    }
                }
                table[i] = (byte)temp;
            }
        }
    }
}
