/*
 * Answers a request that matched no resource. Execute expects an HttpListenerRequest and an
 * HttpListenerResponse. An AJAX request, marked by the X-Requested-With header, receives a JSON
 * failure map. Any other request gets the first existing index file of the document root directory
 * when a server context is present. Otherwise nothing is written. Its Key lets
 * FennedorCommandFactory register it, and IsAbsolute returning false keeps it out of absolute
 * lookups.
 */
using System;
using System.IO;
using System.Net;
using Fennedor.Common.Context;
using Fennedor.Common.Logger;
using Fennedor.Common.Util;

namespace Fennedor.Common.Command
{
    /// <summary>
    /// The FennedorNotFoundCommand creates a respnse for resource not found 404
    /// </summary>
    public class FennedorNotFoundCommand : FennedorCommandAdapter, ICommandKey
    {
        /// <summary>
        /// Registry key under which FennedorCommandFactory finds this command through ICommandKey.
        /// </summary>
        public static string KEY = "404_Not_Found";

        public FennedorNotFoundCommand()
            : base()
        {

        }

        public string Key
        {
            get { return KEY; }
        }

        public override ICommand Clone()
        {
            return new FennedorNotFoundCommand().Assign(this);
        }

        public override bool IsAbsolute()
        {
            return false;
        }

        public override void Execute(Object request, Object response)
        {
            // These casts throw InvalidCastException if the caller passes other request or
            // response types.
            HttpListenerRequest httpRequest = (HttpListenerRequest)request;
            HttpListenerResponse httpResponse = (HttpListenerResponse)response; 
            
            FennedorLogger.LogDebug(() => "FennedorNotFoundCommand.Execute, url = " + httpRequest.RawUrl);

            FennedorMap requestFormFennedorMap = FennedorHttpUtil.GetQueryFennedorMap(httpRequest);
            FennedorMap responseMap = new FennedorMap();

            FennedorContext currentContext = FennedorContext.CurrentContext;

            // send error response in JSON format only 
            if (StringUtil.EqualsIgnoreCase(httpRequest.Headers["X-Requested-With"], "XMLHttpRequest"))
            {
                responseMap.SetValue("status", "failure");
                // PathAndQuery keeps the query string, so a request for /x?id=3 is reported as
                // /x?id=3.
                responseMap.SetValue("statusmessage", "Oops this is an error, we did not find resource " + httpRequest.Url.PathAndQuery);
                // HttpServerContext may be null here, as in the branch below.
                if (currentContext.HttpServerContext != null)
                {
                    responseMap.SetValue("applicationRoot", currentContext.HttpServerContext.ApplicationRoot);
                }
                FennedorHttpUtil.FennedorMapHttpJSONResponse(httpResponse, responseMap);
                return;
            }

            // serve the default document, which only a server context has
            if (currentContext.HttpServerContext == null)
            {
                return;
            }
            string localFilePath = currentContext.HttpServerContext.DocumentRoot;
            // Only a DocumentRoot that is a directory, not a file, leads to an index lookup.
            if (!File.Exists(localFilePath))
            {
                if (Directory.Exists(localFilePath))
                {
                    // Index files are files that are served by default when a directory is requested
                    foreach (string index in currentContext.HttpServerContext.DirectoryIndex)
                    {
                        string path = Path.Combine(localFilePath, index);
                        if (File.Exists(path))
                        {
                            httpResponse.StatusCode = 200;
                            httpResponse.Headers["Cache-Control"] = "no-cache";
                            String mimeType = currentContext.HttpServerContext.GetMimeType(path);
                            httpResponse.Headers[HttpResponseHeader.ContentType] = mimeType;
                            byte[] buffer = File.ReadAllBytes(path);
                            httpResponse.ContentLength64 = buffer.Length;
                            // Disposing the output stream ends the response after the whole buffer
                            // is written; its length was already set as ContentLength64.
                            using (Stream os = httpResponse.OutputStream)
                            {
                                os.Write(buffer, 0, buffer.Length);
                            }
                            return;
                        }
                    }
                }
            }
            // Reached when no index file is found; this method then writes no body and sets no
            // status.
            return;
        }

        private String TuneUrl(String url) 
        {
            // Worked example: "/a%20b/c" becomes "\a%20b\c", then "\a b\c" after UTF-8 decoding,
            // then "a b\c" once the first character is cut. An empty string makes Substring throw.
            url = url.Replace('/', '\\');
            url = System.Web.HttpUtility.UrlDecode(url, System.Text.Encoding.UTF8);
            url = url.Substring(1);
            return url;
        }
    }

}
