using System.Drawing;
using System.IO;

namespace Fennedor.Common.Util
{
    public class ImageUtil
    {
        /// <summary>
        /// Convert Image to Byte[]
        /// </summary>
        /// <param name="image"></param>
        /// <returns></returns>
        public static byte[] ImageToByteArray(Image image)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                // RawFormat keeps the source encoding, so an image loaded from JPEG comes back as
                // JPEG bytes.
                image.Save(ms, image.RawFormat);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Convert Byte[] to Image
        /// </summary>
        /// <param name="byteArrayIn"></param>
        /// <returns></returns>
        public static Image ByteArrayToImage(byte[] byteArrayIn)
        {
            // The stream stays open because GDI+ needs it for the whole life of the returned
            // Image.
            MemoryStream ms = new MemoryStream(byteArrayIn);
            return Image.FromStream(ms);
        }

        /// <summary>
        /// Convert Byte[] to Image
        /// </summary>
        /// <param name="byteArrayIn"></param>
        /// <returns></returns>
        public static Image ByteArrayToImage(byte[] byteArrayIn, int offset, int length)
        {
            // Only the bytes from offset to offset + length are decoded.
            MemoryStream ms = new MemoryStream(byteArrayIn, offset, length);
            return Image.FromStream(ms);
        }

    }
}
