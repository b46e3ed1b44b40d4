/*
 * Builds encoded blobs by hand and checks that BlobDecoder reads them back. Blob lays out an ASCII
 * preamble, the body length as an int32 in BitConverter's byte order, the body, and a CRC16ANSI of
 * everything before it. ImageEntry and ZLib shape the body or wrap the whole blob. The single test
 * decodes one image blob, then the same binary blob three ways: raw, zlib-wrapped and base64. It
 * then damages one byte to break the checksum and feeds an unknown preamble to get an exception.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Fennedor.Common;
using Fennedor.Common.Util;
using Xunit;

namespace SelmelorTests
{
	public class DecoderTests
	{
		/// <summary>
		/// Preamble, int32 body length, body, then the CRC16ANSI of all that.
		/// </summary>
		static byte[] Blob(string preamble, byte[] body)
		{
			byte[] blob = Encoding.ASCII.GetBytes(preamble).Concat(BitConverter.GetBytes(body.Length)).Concat(body).ToArray();
			return blob.Concat(BitConverter.GetBytes(CRC16ANSI.Compute(blob, blob.Length))).ToArray();
		}

		/// <summary>
		/// Each entry is an int32 length followed by the encoded bytes of a blank 4×4 bitmap, so
		/// entries can be concatenated into one body and split again by their lengths.
		/// </summary>
		static byte[] ImageEntry(ImageFormat format)
		{
			MemoryStream image = new MemoryStream();
			new Bitmap(4, 4).Save(image, format);
			return BitConverter.GetBytes((int)image.Length).Concat(image.ToArray()).ToArray();
		}

		/// <summary>
		/// "ZLib", a zlib header, the deflated blob (the Adler-32 trailer is left off).
		/// </summary>
		static byte[] ZLib(byte[] blob)
		{
			MemoryStream deflated = new MemoryStream();
			// The using block has to close before ToArray is called, because DeflateStream writes
			// its last block only when disposed.
			using (DeflateStream deflater = new DeflateStream(deflated, CompressionMode.Compress))
			{
				deflater.Write(blob, 0, blob.Length);
			}
			// DeflateStream writes raw deflate with no header, so the two zlib header bytes are
			// added by hand between the "ZLib" tag and the data.
			return Encoding.ASCII.GetBytes("ZLib").Concat(new byte[] { 0x78, 0x9C }).Concat(deflated.ToArray()).ToArray();
		}

		[Fact]
		public void BlobDecoderDecodesEachBlobKind()
		{
			BlobDecoder images = new BlobDecoder();
			images.Decode(Blob("IMG:", ImageEntry(ImageFormat.Png).Concat(ImageEntry(ImageFormat.Jpeg)).ToArray()));
			Assert.True(images.IsValidCheckSum());
			// The image body holds two entries, a PNG and a JPEG, so the element count is 2.
			Assert.Equal(2, images.GetElementSize(0));
			Assert.Equal("image/Png", ((Dictionary<string, object>)images.GetDataValue(0))["MimeType"]);
			Assert.Equal("image/Jpeg", ((Dictionary<string, object>)images.GetDataValue(1))["MimeType"]);

			byte[] binary = Blob("ABD:", new byte[] { 5, 6, 7 });
			BlobDecoder plain = new BlobDecoder(), zipped = new BlobDecoder(), base64 = new BlobDecoder();
			plain.Decode(binary);
			zipped.Decode(ZLib(binary));
			base64.DecodeBase64(Convert.ToBase64String(binary));
			// All three decoders must give the same result whether the input was raw, compressed
			// or base64 text.
			foreach (BlobDecoder decoder in new[] { plain, zipped, base64 })
			{
				Assert.True(decoder.IsValidCheckSum());
				Assert.Equal(3, decoder.GetMetaValue("DataLength"));
				Assert.Equal((byte)7, decoder.GetDataValue(2));
			}

			// "ABD:" takes bytes 0–3 and the length takes 4–7, so the body starts at 8. Index 9 is
			// the body byte 6; flipping its low bit makes it 7, and the stored CRC no longer
			// matches.
			binary[9] ^= 1;
			plain.Decode(binary);
			Assert.False(plain.IsValidCheckSum());
			// "XYZ:" is not a preamble the decoder knows, so Decode is expected to throw rather
			// than return bad data.
			Assert.Throws<FennedorException>(() => plain.Decode(Encoding.ASCII.GetBytes("XYZ:0000")));
		}
	}
}
