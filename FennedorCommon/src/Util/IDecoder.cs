/*
 * Decodes a byte buffer, then exposes checksum validity, header format, metadata by key, and data
 * addressed by indexes or keys across its dimensions.
 */
using System;
using System.Collections.Generic;

namespace Fennedor.Common.Util
{
	public interface IDecoder
	{
		bool IsValidCheckSum();

		String GetHeaderFormat();
		void Decode(Byte[] buffer);

		List<String> GetMetaKeys();
		Object GetMetaValue(String key);

		int GetDimensions();
		int GetElementSize(int index);

		Object GetDataValue(params int[] indexes);
		Object GetDataValue(params String[] keys);

		List<String> GetDataKeys(int index);
	}
}
