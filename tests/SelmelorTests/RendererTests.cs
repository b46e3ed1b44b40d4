/*
 * Checks renderer output. A barcode PNG is decoded back with ZXing, and CSV, JSON and a whole
 * HTML5 page are compared as exact strings. Part and Page are minimal subclasses that fill only
 * the hooks the test needs. Page's body renders a Part, so the page string also shows where
 * component output lands.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Fennedor.Common.Context;
using Fennedor.Common.Renderer;
using Xunit;
using ZXing;

namespace SelmelorTests
{
	public class RendererTests
	{
		class Part : HtmlComponentRenderer
		{
			public Part(FennedorMap map) : base(map) { }

			public override void RenderContent(TextWriter writer)
			{
				// Reads id from the map handed to the base constructor.
				writer.Write("<p>" + FennedorMap.GetValue("id") + "</p>");
			}
		}

		class Page : HTML5PageRenderer
		{
			public override void RenderHeadTitle(TextWriter writer)
			{
				writer.Write("<title>T</title>");
			}

			public override void RenderBodyContent(TextWriter writer)
			{
				FennedorMap map = new FennedorMap();
				map.SetValue("id", "7");
				new Part(map).Render(writer);
			}
		}

		[Fact]
		public void BarcodeRendererWritesPngThatDecodes()
		{
			// CODE_93 drew a Data Matrix while only "EAN_93" was its key.
			FennedorMap map = new FennedorMap();
			map.SetValue("barcode", "SELMELOR1");
			map.SetValue("barcodeformat", "CODE_93");
			map.SetValue("width", 300);
			map.SetValue("height", 100);
			MemoryStream png = new MemoryStream();
			new BarcodeRenderer(map).Render(new BinaryWriter(png));
			Bitmap image = new Bitmap(new MemoryStream(png.ToArray()));
			// Decoding the rendered image back is the check that the requested format was actually
			// drawn.
			Result result = new BarcodeReader().Decode(image);
			Assert.Equal(ImageFormat.Png, image.RawFormat);
			Assert.Equal("CODE_93 SELMELOR1", result.BarcodeFormat + " " + result.Text);
			// The renderer writes the image type and MIME type back into the map it was given.
			Assert.Equal("Png image/Png", map.GetValue("ImageType") + " " + map.GetValue("ImageMimeType"));
		}

		[Fact]
		public void TextRenderersWriteCsvJsonAndHtml()
		{
			FennedorMap map = new FennedorMap();
			map.SetValue("id", "7");
			map.SetValue("name", "a;\"b\"");
			FennedorMapCSVRenderer csv = new FennedorMapCSVRenderer(map);
			// "id AS Number" writes id's value under the header "Number".
			csv.Keys = new[] { "id AS Number", "name" };
			StringWriter text = new StringWriter();
			csv.Render(csv.Keys, text);
			// The first Render writes the header row and the second the values; the expected
			// string shows no separator between them.
			csv.Render(text);
			// 7 is written bare, while the value holding ';' and quotes is wrapped in quotes and
			// its quotes doubled.
			Assert.Equal("\"Number\";\"name\"7;\"a;\"\"b\"\"\"", text.ToString());

			// Without Keys the map's own keys are written (this threw while their array was dropped).
			FennedorMap one = new FennedorMap();
			one.SetValue("id", "7");
			text = new StringWriter();
			new FennedorMapCSVRenderer(one).Render(text);
			new FennedorMapJSONWithHashRenderer(one).Render(text);
			new ListJSONRenderer<string>(new List<string> { "a\"b", "c\td\n" }).Render(text);
			Assert.Equal("7{\n  \"idHash\":\"" + "7".GetHashCode() + "\",\n  \"id\":\"7\"\n}[\n\"a\\\"b\",\n\"c\\u0009d\\u000a\"\n]", text.ToString());

			text = new StringWriter();
			new Page().Render(text);
			Assert.Equal("<!DOCTYPE html>\n<html>\n<head>\n<title>T</title><meta http-equiv=\"X-UA-Compatible\" content=\"IE=edge\"><meta charset=\"UTF-8\">"
				+ "<style type=\"text/css\"></style>\n<script type=\"text/javascript\"></script>\n</head>\n<body>\n<p>7</p></body>\n</html>\n", text.ToString());
		}
	}
}
