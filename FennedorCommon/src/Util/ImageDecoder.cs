/*
 * Decodes an "IMG:" buffer laid out as a 4-byte preamble, an Int32 ImageLength, then records of an
 * Int32 length followed by that many image bytes, ending with a UInt16 checksum in the last two
 * bytes. ImageDecoder reads the header and hands the remaining offset to InternalImageDataArray.
 * That class turns each record into a dictionary and returns the offset just past the last record,
 * where the checksum is read. Header and entries exist only after Decode, so the query methods
 * depend on it having run.
 */
using System;
using System.Linq;
using System.Text;
using System.Drawing;
using System.Collections.Generic;
using System.Drawing.Imaging;

namespace Fennedor.Common.Util
{
	public class ImageDecoder : IDecoder
	{	
		private Dictionary<string, Object> header = null;
		private byte[] buffer = null;
		
		private InternalImageDataArray data = null;
		
		private uint checkSum = 0; 
		private int computedCheckSum = 0;
			
		private int currentOffset = 0;

		public ImageDecoder()
		{
		}
		
		public virtual void Decode(byte[] buffer)
		{
			this.buffer = buffer;
			header = ReadHeader(buffer);
			ReadArray(buffer);
			// currentOffset now points just past the last record, which should be the final two
			// bytes of the buffer.
			checkSum = System.BitConverter.ToUInt16(buffer, currentOffset); currentOffset += 2;
			// The count adds the 8 header bytes to ImageLength. For example, ImageLength 100 gives
			// 108.
			computedCheckSum = CRC16ANSI.Compute(this.buffer, (int)header["ImageLength"]+8);
		}
		
		public virtual bool IsValidCheckSum()
		{
			// A stored checksum of zero is always treated as invalid, even if the computed value
			// is zero.
			if(checkSum == 0) {
				return false;
			}
			if(checkSum == computedCheckSum)
			{
				return true;
			}
			return false;
			
		}

		public virtual List<string> GetMetaKeys()
		{
			return(header.Keys.ToList<string>()); 
		}

		public virtual Object GetMetaValue(string key)
		{
			return(header[key]);
		}
		
		public virtual int GetDimensions()
		{
			return 1;
		}

		/// <summary>
		/// The index is ignored, and the result is the number of decoded images.
		/// </summary>
		public virtual int GetElementSize(int index)
		{
			if(data == null)
			{
				return 0;
			}
			return data.GetDataSize();
		}	
		
		public virtual Object GetDataValue(params int[] indexes)
		{
			if(data == null)
			{
				return null;
			}
			List<Dictionary<string,Object>> dataEntries = data.GetDataEntries();
			
			// With one index, that index picks the entry. With two or more, the second is used and
			// the first is ignored, matching the single dimension. An out-of-range index returns
			// null rather than throwing.
			int index = 0;
			if (indexes.Length == 1) {
				index = indexes[0];
			} else {
				index = indexes[1];
			}
			if(index >= 0 && index < dataEntries.Count)  {
				return dataEntries[index];
			}
			return null;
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

		/// <summary>
		/// Resets currentOffset to 0, so a repeated Decode starts from the beginning of the new
		/// buffer.
		/// </summary>
		private Dictionary<string,Object> ReadHeader(byte[] buffer)
        {
            currentOffset = 0;
            Dictionary<string, Object> map = new Dictionary<string, Object>();
            map["Preamble"] = Encoding.UTF8.GetString(buffer, 0, 4);
            currentOffset += 4;

            map["ImageLength"] = System.BitConverter.ToInt32(buffer, currentOffset);
            currentOffset += 4;

            return(map);
        }	
		
		void ReadArray(byte[] buffer)
		{
			data = new InternalImageDataArray();
			currentOffset = data.Decode(buffer, currentOffset);
		}
	}
	
	class InternalImageDataArray
	{
		private byte[] buffer = null;
		
		private List<Dictionary<string, Object>> arrayDataEntries = null;
		
		private int currentOffset = 0;
		
		public InternalImageDataArray()
		{
			buffer = null;
			arrayDataEntries = null;
			currentOffset = 0;
		}

		public int Decode(byte[] buffer, int offset) 
		{
			this.buffer = buffer;
			currentOffset = offset;
			
			ReadArrayDataEntries();
			
			return currentOffset;
		}
		
		public int GetDataSize()
		{
			if(arrayDataEntries == null) {
				return 0;
			}
			return arrayDataEntries.Count;
		}
		
		public List<Dictionary<string,Object>> GetDataEntries()
		{
			return arrayDataEntries;
		}
		
		/// <summary>
		/// Each entry holds Length, Offset (where the image bytes start), the decoded Image,
		/// ImageType and MimeType.
		/// </summary>
		private List<Dictionary<string,Object>> ReadArrayDataEntries() 
		{
			arrayDataEntries = new List<Dictionary<string,Object>>();
			
			// Stops two bytes before the end so the trailing checksum is not read as a record.
			while(currentOffset < buffer.Length-2)
			{
				int imageLength = System.BitConverter.ToInt32(buffer, currentOffset);
				currentOffset += 4;
				// Rejects negative lengths and lengths running past the buffer end. For example,
				// in a 50-byte buffer with image bytes starting at 12, the length may be at most
				// 38.
				if(imageLength < 0 || imageLength > buffer.Length - currentOffset)
				{
					throw new System.Exception("Invalid Format, image length " + imageLength);
				}

				Dictionary<string,Object> offsetLengthEntry = new Dictionary<string,Object>();
				offsetLengthEntry["Length"] = imageLength;
				offsetLengthEntry["Offset"] = currentOffset;
				
				var image = GetImageFromBuffer(currentOffset, imageLength);
				var imageFormat = image.RawFormat;
				// The converter yields the format name, such as "Png", so the MIME type becomes
				// "image/Png".
				var extension = new ImageFormatConverter().ConvertToString(imageFormat);
				offsetLengthEntry["Image"] = image;
				offsetLengthEntry["ImageType"] = extension;
				offsetLengthEntry["MimeType"] = "image/" + extension;
				
				arrayDataEntries.Add(offsetLengthEntry);
				
				currentOffset += imageLength;
			}
			return arrayDataEntries;
		}
		
		private Image GetImageFromBuffer(int offset, int length)
		{
			return ImageUtil.ByteArrayToImage(buffer, offset, length);
		}
	}
}
