/*
 * Picks a decoder for a byte buffer from its first four bytes read as UTF-8, stores it in
 * parentDecoder, and passes the whole buffer to it. "ABD:" selects BinaryDecoder, "IMG:" selects
 * ImageDecoder, and "ZLib" selects a ZLibDecoder built with this instance. Every query method
 * forwards to that stored decoder. Before any decode has chosen one, the query methods return
 * null, 0, "" or false. Call one of the decode methods first. Each later decode replaces the
 * stored decoder, so only the last buffer can be queried.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Drawing.Imaging;

using Fennedor.Common.Logger;

namespace Fennedor.Common.Util
{
	/// <summary>
	/// The Decoder can get prescribed portions of the buffer or
	/// decode a portions based on a variety of formatting schemes.  
	/// This is the most general form upon which all others depend
	/// </summary>
	public class BlobDecoder : DecoderDecorator
	{
		public BlobDecoder() :
			base(null)
		{	
		}
		
		public BlobDecoder(IDecoder parentDecoder) :
			base(parentDecoder)
		{	
		}			

		/// <summary>
		/// Also accepts "&lt;?xm", which GetInternalDecoder maps to no decoder. A buffer shorter
		/// than four bytes makes Encoding.GetString throw ArgumentOutOfRangeException.
		/// </summary>
		public static bool IsDecodeable(byte[] buffer)
		{
			string preamble = Encoding.UTF8.GetString(buffer, 0, 4);
			
			if(preamble.Equals("ABD:"))
			{
				return true;
			}
			if(preamble.Equals("IMG:"))
			{
				return true;
			}
			if(preamble.Equals("ZLib"))
			{
				return true;
			}
			if(preamble.Equals("<?xm"))
			{
				return true;
			}
			return(false);
		}
		
		/// <summary>
		/// Returns false when no buffer has been decoded, because there is no checksum to test.
		/// </summary>
		public override bool IsValidCheckSum()
		{
			if(parentDecoder != null) 
			{
				return(parentDecoder.IsValidCheckSum());
			}
			return(false);
		}

		public void DecodeFile(string fileName)
		{
			byte[] fileBuffer = File.ReadAllBytes(fileName);
			Decode(fileBuffer);
		}
		
		/// <summary>
		/// Throws FennedorException for any preamble without an inner decoder, XML included; the
		/// message carries the four preamble characters.
		/// </summary>
		public override void Decode(byte[] buffer)
		{
			IDecoder internalDecoder = GetInternalDecoder(buffer);
			if(internalDecoder != null)
			{
				// Compares runtime type names, so a decoder of this object's own type is never
				// handed the same buffer again.
				if (GetType().Name == internalDecoder.GetType().Name)
				{
              		throw new FennedorException("Invalid Format, Recursion");
				}
			 	parentDecoder = internalDecoder;
				if(parentDecoder != null)
				{
					parentDecoder.Decode(buffer);
					return;
				}
			}
			
			string preamble = Encoding.UTF8.GetString(buffer, 0, 4);
			throw new FennedorException("Invalid Format, unknown preamble = " + preamble );
		}
		
		/// <summary>
		/// Unlike Decode, an unknown preamble here throws nothing and leaves parentDecoder null.
		/// Convert.FromBase64String throws FormatException on text that is not valid Base64.
		/// </summary>
		public void DecodeBase64(string bufferBase64)
		{
			byte[] buffer = Convert.FromBase64String(bufferBase64); 

			parentDecoder = GetInternalDecoder(buffer);
			if(parentDecoder != null)
			{
				parentDecoder.Decode(buffer);
			}
		}		
		
		/// <summary>
		/// A null buffer yields null. Any other buffer must hold at least four bytes.
		/// </summary>
		private IDecoder GetInternalDecoder(byte[] buffer)
        {
        	if(buffer == null)
        	{
				return null;
        	}
			string preamble = Encoding.UTF8.GetString(buffer, 0, 4);
			if(preamble.Equals("ABD:"))
			{
				Console.WriteLine("BlobDecoder.GetInternalDecoder found ABD:");
				return new BinaryDecoder();
			}
			if(preamble.Equals("IMG:"))
			{
				Console.WriteLine("BlobDecoder.GetInternalDecoder found IMG:");
				return new ImageDecoder();
			}
			if(preamble.Equals("ZLib"))
			{
				Console.WriteLine("BlobDecoder.GetInternalDecoder found ZLib:");
				return new ZLibDecoder(this);
			}
			// XML gets no inner decoder, so Decode reaches its unknown-preamble exception.
			if(preamble.Equals("<?xm"))
			{
				return null;
			}
			return(null);
        }	

	    /// <summary>
	    /// Returns a Human Readable View of the objects contents.
	    /// </summary>
	    public override string ToString() 
		{
			if(parentDecoder == null)
			{
				return "";
			}
			return(parentDecoder.ToString());
		}
		
		public override String GetHeaderFormat()
		{
        	return parentDecoder.GetHeaderFormat();
		}
		
		public override List<string> GetMetaKeys()
		{
			if(parentDecoder == null)
			{
				return null;
			}
			return(parentDecoder.GetMetaKeys());
		}
		
		public override Object GetMetaValue(string key)
		{
			if(parentDecoder == null)
			{
				return null;
			}
			return(parentDecoder.GetMetaValue(key));
		}
		
		public override int GetDimensions()
		{
			if(parentDecoder == null)
			{
				return 0;
			}
			return(parentDecoder.GetDimensions());
		}

		public override int GetElementSize(int index)
		{
			if(parentDecoder == null)
			{
				return 0;
			}
			return(parentDecoder.GetElementSize(index));
		}	
		
		public override Object GetDataValue(params int[] indexes)
		{	
			if(parentDecoder == null)
			{
				return null;
			}
			return(parentDecoder.GetDataValue(indexes));
		}	
		
		public override Object GetDataValue(params string[] keys)
		{
			if(parentDecoder == null)
			{
				return null;
			}
			return(parentDecoder.GetDataValue(keys));
		}			
	
		public override List<string> GetDataKeys(int index)
		{
			if(parentDecoder == null)
			{
				return null;
			}
			return(parentDecoder.GetDataKeys(index));
		}
	}
}
