/*
 * Answers an HTTP request with the icon of the web browser held by the current context, as an SVG
 * image. Execute casts its arguments to HttpListener request and response objects, reads the
 * browser through reflection and writes the rendered icon through FennedorHttpUtil. When the
 * context has no such property, or the property holds null, nothing is written to the response.
 */
using System;
using System.IO;
using System.Net;

using Fennedor.Common.Util;
using Fennedor.Common.Context;
using Fennedor.Common.Command;
using Fennedor.Common.Logger;

namespace Fennedor.Common.Browser
{
    /// <summary>
    /// Fennedor Web Browser Image Command
    /// </summary>
    public class FennedorWebBrowserImageCommand : ICommand, Factoryable
    {
        protected bool allowed;

        public FennedorWebBrowserImageCommand()
            : base()
        {
            this.allowed = true;
        }

        public ICommand Clone()
        {
            // Returns a fresh command, so a clone always has Allowed reset to true, whatever the
            // source's value was.
            return new FennedorWebBrowserImageCommand();
        }

        Factoryable Factoryable.Clone()
        {
            return Clone();
        }

        public bool Allowed
        {
            get { return allowed; }
            set { allowed = value; }
        }

        public void Execute(Object request, Object response)
        {
            // Request and response must be HttpListener objects; any other type makes these casts
            // throw InvalidCastException.
            HttpListenerRequest httpRequest = (HttpListenerRequest)request;
            HttpListenerResponse httpResponse = (HttpListenerResponse)response;
            FennedorMap targetMap = FennedorHttpUtil.GetQueryFennedorMap(httpRequest);
            FennedorLogger.LogInfo("FennedorWebBrowserImageCommand.Execute, url = " + httpRequest.RawUrl);
            FennedorMap parameterMap = new FennedorMap();

            // The current context type may not have a FennedorWebBrowser property. Looking it up
            // by reflection means those contexts are skipped without a compile-time dependency.
            FennedorContext context = FennedorContext.CurrentContext;
            Type type = context.GetType();

            if (type.GetProperty("FennedorWebBrowser") != null)
            {
                FennedorWebBrowser webBrowser = (FennedorWebBrowser)type.GetProperty("FennedorWebBrowser").GetValue(context);

                if (webBrowser != null)
                {
                    FennedorWebBrowser.HtmlRenderer htmlRenderer = webBrowser.GetHtmlRenderer();
                    // The renderer writes the SVG markup into this in-memory writer, and its text
                    // becomes the Image value below.
                    StringWriter iconWriter = new StringWriter();
                    htmlRenderer.RenderBrowserIcon(iconWriter);

                    FennedorMap image = new FennedorMap();
                    // The map passes the SVG text, together with its image type and MIME type, to
                    // FennedorMapHttpImageResponse.
                    image.SetValue("ImageType", "svg");
                    image.SetValue("ImageMimeType", "image/svg+xml");
                    image.SetValue("Image", iconWriter.ToString());

                    FennedorHttpUtil.FennedorMapHttpImageResponse(httpResponse, image);
                }
            }
        }

        public virtual bool IsAbsolute()
        {
            return false;
        }

        public virtual bool IsSessionSupported()
        {
            return false;
        }
    }
}
