using System.IO;
using System.IO.Compression;

namespace Fennedor.Common.Util
{
	/// <summary>
	/// Decodes a "ZLib" blob: the preamble, then a zlib stream holding another blob.
	/// </summary>
	public class ZLibDecoder : DecoderDecorator
	{
		public ZLibDecoder(BlobDecoder blobDecoder) :
			base(blobDecoder)
		{
		}

		/// <summary>
		/// Skips the preamble and the 2-byte zlib header, inflates the rest and hands the inner blob
		/// to the BlobDecoder, which then answers for it.
		/// </summary>
		public override void Decode(byte[] buffer)
		{
			using (DeflateStream inflater = new DeflateStream(new MemoryStream(buffer, 6, buffer.Length - 6), CompressionMode.Decompress))
			using (MemoryStream inner = new MemoryStream())
			{
				inflater.CopyTo(inner);
				parentDecoder.Decode(inner.ToArray());
			}
		}
	}
}
