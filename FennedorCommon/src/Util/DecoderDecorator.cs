using System;
using System.Text;
using System.Collections.Generic;

using Fennedor.Common.Logger;

namespace Fennedor.Common.Util
{
	/// <summary>
	/// The Decoder can get prescribed portions of the buffer or
	/// decode a portions based on a variety of formatting schemes.  
	/// This is the most general form upon which all others depend
	/// </summary>
	public abstract class DecoderDecorator : IDecoder
	{
		protected IDecoder parentDecoder;

		/// <summary>
		/// Nothing is checked here; every member below dereferences parentDecoder, so a null one
		/// throws on first use unless a subclass guards it.
		/// </summary>
		public DecoderDecorator(IDecoder parentDecoder)
		{
			this.parentDecoder = parentDecoder;
		}	
		
		public virtual bool IsValidCheckSum()
		{
			return (parentDecoder.IsValidCheckSum());
		}
		
		public virtual string GetHeaderFormat()
		{
			return parentDecoder.GetHeaderFormat();
		}

		public virtual void Decode(byte[] buffer)
		{
			parentDecoder.Decode(buffer);
		}

		/// <summary>
		/// Returns a Human Readable View of the objects contents.
		/// </summary>
		public override string ToString()
		{
			// Forwards to the wrapped decoder, so a wrapper's text shows what the inner decoder
			// holds.
			return parentDecoder.ToString();
		}	
		
		public virtual List<string> GetMetaKeys()
		{
			return parentDecoder.GetMetaKeys();
		}
		
		public virtual Object GetMetaValue(string key)
		{
			return parentDecoder.GetMetaValue(key);
		}
		
		public virtual int GetDimensions()
		{
			return parentDecoder.GetDimensions();
		}

		public virtual int GetElementSize(int index)
		{
			return parentDecoder.GetElementSize(index);
		}	
		
		/// <summary>
		/// The params array is passed straight through, keeping the index list intact rather than
		/// nesting it.
		/// </summary>
		public virtual Object GetDataValue(params int[] indexes)
		{
			return parentDecoder.GetDataValue(indexes);
		}
		
		public virtual Object GetDataValue(params string[] keys)
		{
			return parentDecoder.GetDataValue(keys);
		}			
		
		public virtual List<string> GetDataKeys(int index)
		{
			return parentDecoder.GetDataKeys(index);
		}
	}
}
