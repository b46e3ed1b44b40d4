/*
 * Splits a byte buffer into a header dictionary (Preamble, DataLength), a data array and two
 * checksums: the stored one and one recomputed with CRC16ANSI. Decode must run before the other
 * members and replaces all state on each call. The data is exposed as a single dimension indexed
 * by byte position.
 */
using System;
using System.Linq;
using System.Text;
using System.Collections.Generic;

namespace Fennedor.Common.Util
{
	/// <summary>
	/// Decodes a BinaryDataArray blob: one dimension whose elements are the data bytes.
	/// </summary>
	public class BinaryDecoder : IDecoder
	{
		private Dictionary<string, Object> header = null;
		private byte[] data = null;

		private uint checkSum = 0;
		private int computedCheckSum = 0;

		public BinaryDecoder()
		{
		}

		/// <summary>
		/// Layout: "ABD:", int32 DataLength, DataLength bytes, then a 2-byte CRC16ANSI over header and
		/// data.
		/// </summary>
		public virtual void Decode(byte[] buffer)
		{
			// Example: a DataLength of 3 puts the data at offsets 8 to 10 and the stored CRC at
			// offsets 11 and 12, and the CRC is computed over bytes 0 to 10.
			header = new Dictionary<string, Object>();
			header["Preamble"] = Encoding.UTF8.GetString(buffer, 0, 4);
			int dataLength = BitConverter.ToInt32(buffer, 4);
			header["DataLength"] = dataLength;
			data = new byte[dataLength];
			Array.Copy(buffer, 8, data, 0, dataLength);
			checkSum = BitConverter.ToUInt16(buffer, 8 + dataLength);
			computedCheckSum = CRC16ANSI.Compute(buffer, 8 + dataLength);
		}

		public virtual bool IsValidCheckSum()
		{
			return checkSum == computedCheckSum;
		}

		public virtual List<string> GetMetaKeys()
		{
			return header.Keys.ToList<string>();
		}

		public virtual Object GetMetaValue(string key)
		{
			return header[key];
		}

		public virtual int GetDimensions()
		{
			return 1;
		}

		public virtual int GetElementSize(int index)
		{
			if (data == null)
			{
				return 0;
			}
			return data.Length;
		}

		public virtual Object GetDataValue(params int[] indexes)
		{
			// An index outside 0 to data.Length - 1, or a call before Decode, yields null. Only
			// the first index is read.
			if (data == null || indexes[0] < 0 || indexes[0] >= data.Length)
			{
				return null;
			}
			return data[indexes[0]];
		}

		public virtual Object GetDataValue(params string[] keys)
		{
			throw new System.Exception("Unsupported Operation");
		}

		public virtual List<string> GetDataKeys(int index)
		{
			throw new System.Exception("Unsupported Operation");
		}

		public virtual String GetHeaderFormat()
		{
			throw new System.Exception("Unsupported Operation");
		}
	}
}
