/*
 * Draws a barcode with ZXing from settings held in a FennedorMap and writes the image to a stream
 * or a BinaryWriter. RenderContent reads the text, the symbology and the image format. It records
 * ImageType and ImageMimeType back into the same map, sets the size options and saves the bitmap.
 * Both Render overloads go through it, so a caller can read the MIME type from the map after
 * rendering.
 */
using System;
using System.Drawing.Imaging;
using System.IO;
using Fennedor.Common.Context;
using ZXing;

namespace Fennedor.Common.Renderer
{
    /// <summary>
    /// Writes a barcode image whose text, symbology, image format and optional size come from
    /// FennedorMap entries, and writes the chosen image type and MIME type back into the same map.
    /// </summary>
    public class BarcodeRenderer : IBinaryRenderer
    {
        /// <summary>
        /// Shared with the caller: RenderContent reads its settings from this map and writes
        /// ImageType and ImageMimeType into it.
        /// </summary>
        protected FennedorMap FennedorMap;

        public BarcodeRenderer(FennedorMap fennedorMap)
        {
            this.FennedorMap = fennedorMap;
        }

        /**
        * Renders the barcode image into the stream
        **/
        public virtual void RenderContent(Stream stream)
        {
            // Missing keys default to empty strings, which select DATA_MATRIX and Png below.
            string barcode = FennedorMap.GetStringValueOrDefault("barcode", "");
            string barcodeFormatName = FennedorMap.GetStringValueOrDefault("barcodeformat", "");
            string imageFormatName = FennedorMap.GetStringValueOrDefault("imageformat", "");
            BarcodeFormat barcodeFormat = GetBarcodeFormat(barcodeFormatName);
            ImageFormat imageFormat = GetImageFormat(imageFormatName);
            // These entries are set before encoding, so they are in the map even when Write later
            // throws. ImageFormat.ToString gives names such as Png or Jpeg, so the default case
            // gives image/Png.
            FennedorMap.SetValue("ImageType", imageFormat.ToString());
            FennedorMap.SetValue("ImageMimeType", "image/" + imageFormat.ToString());

            BarcodeWriter barcodeWriter = new BarcodeWriter();
            // A width or height of 0 or less leaves that option unset, so ZXing's own default is
            // used for it.
            int width = FennedorMap.GetIntValueOrDefault("width", 0);
            int height = FennedorMap.GetIntValueOrDefault("height", 0);
            // PureBarcode draws only the symbol, without the text printed under it.
            barcodeWriter.Options.PureBarcode = true;
            barcodeWriter.Options.Margin = 0;
            if (width > 0)
            {
                barcodeWriter.Options.Width = width;
            }
            if (height > 0)
            {
                barcodeWriter.Options.Height = height;
            }
            barcodeWriter.Format = barcodeFormat;
            // Options.Margin is stored in this same hints table, so this write replaces the 0 set
            // above and the margin ends up as 10.
            barcodeWriter.Options.Hints[EncodeHintType.MARGIN] = 10;
            barcodeWriter.Options.Hints[EncodeHintType.CHARACTER_SET] = "UTF-8";
            try
            {
                using (System.Drawing.Bitmap bitmap = barcodeWriter.Write(barcode))
                {
                    bitmap.Save(stream, imageFormat);
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /**
        * Maps an image format name to the image format, png by default
        **/
        private ImageFormat GetImageFormat(string sImageFormat)
        {
            // Names are matched ignoring case; anything unknown, including the empty string, falls
            // back to Png.
            switch (sImageFormat.ToLower())
            {
                case "bmp":
                    return ImageFormat.Bmp;
                case "jpg":
                case "jpeg":
                    return ImageFormat.Jpeg;
                case "gif":
                    return ImageFormat.Gif;
                case "png":
                    return ImageFormat.Png;
                default:
                    return ImageFormat.Png;
            }
        }

        /**
        * Maps a barcode format name to the barcode format, data matrix by default
        **/
        private BarcodeFormat GetBarcodeFormat(string sBarcodeFormat)
        {
            // Names are matched ignoring case, so qr_code gives QR_CODE; unknown or empty names
            // fall back to DATA_MATRIX.
            switch (sBarcodeFormat.ToUpper())
            {
                case "AZTEC":
                    return BarcodeFormat.AZTEC;
                case "CODABAR":
                    return BarcodeFormat.CODABAR;
                case "CODE_128":
                    return BarcodeFormat.CODE_128;
                case "CODE_39":
                    return BarcodeFormat.CODE_39;
                case "CODE_93":
                    return BarcodeFormat.CODE_93;
                case "DATA_MATRIX":
                    return BarcodeFormat.DATA_MATRIX;
                case "EAN_8":
                    return BarcodeFormat.EAN_8;
                case "EAN_13":
                    return BarcodeFormat.EAN_13;
                case "ITF":
                    return BarcodeFormat.ITF;
                case "MAXICODE":
                    return BarcodeFormat.MAXICODE;
                case "QR_CODE":
                    return BarcodeFormat.QR_CODE;
                case "RSS_14":
                    return BarcodeFormat.RSS_14;
                case "RSS_EXPANDED":
                    return BarcodeFormat.RSS_EXPANDED;
                case "UPC_A":
                    return BarcodeFormat.UPC_A;
                case "UPC_E":
                    return BarcodeFormat.UPC_E;
                case "UPC_EAN_EXTENSION":
                    return BarcodeFormat.UPC_EAN_EXTENSION;
                default:
                    return BarcodeFormat.DATA_MATRIX;
            }
        }

        /**
        * Renders the barcode image into the binary writer
        **/
        public virtual void Render(BinaryWriter writer)
        {
            MemoryStream memoryStream = null;
            try
            {
                memoryStream = new MemoryStream();
                this.RenderContent(memoryStream);
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                // MemoryStream.ToArray still works after Close, so the bytes are copied out after
                // the stream is closed.
                memoryStream.Close();
            }
            byte[] bytes = memoryStream.ToArray();
            // BinaryWriter.Write(byte[]) writes the raw image bytes with no length prefix.
            writer.Write(bytes);
        }

        /**
        * Renders the barcode image into the stream
        **/
        public virtual void Render(Stream stream)
        {
            // Writes straight to the given stream without buffering and leaves the stream open.
            this.RenderContent(stream);
        }
    }
}
