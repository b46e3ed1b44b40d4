using System;
using System.IO;
using System.Threading;
using System.Web;
using System.Web.Hosting;
using Fennedor.Common.Util;

namespace Fennedor.Common.Server
{
	/// <summary>
	/// An in-process ASP.NET host for the document root. It lives in an application domain of its
	/// own, loaded from this assembly's file, so nothing has to be copied into the document root.
	/// </summary>
	public class FennedorAspNetRuntimeProxy : MarshalByRefObject
	{
		public static FennedorAspNetRuntimeProxy Start(string physicalPath, string virtualPath, string binPath, string configFile)
		{
			physicalPath = Path.GetFullPath(physicalPath);
			string id = "FennedorAspNet" + Guid.NewGuid().ToString("N");
			AppDomainSetup setup = new AppDomainSetup();
			setup.ApplicationBase = physicalPath;
			setup.PrivateBinPath = StringUtil.IsEmptyOrNull(binPath) ? "bin" : binPath;
			setup.ConfigurationFile = Path.Combine(physicalPath, configFile);
			AppDomain domain = AppDomain.CreateDomain(id, null, setup);
			domain.SetData(".appDomain", "*");
			domain.SetData(".appPath", physicalPath);
			domain.SetData(".appVPath", virtualPath);
			domain.SetData(".appId", id);
			domain.SetData(".domainId", id);
			domain.SetData(".hostingVirtualPath", virtualPath);
			domain.SetData(".hostingInstallDir", Path.GetDirectoryName(typeof(object).Assembly.Location));
			// Mono's System.Web reads the machine web.config (the page handlers) only for a domain marked hosted.
			domain.SetData(".:!MonoAspNetHostedApp!:.", "yes");
			Type type = typeof(FennedorAspNetRuntimeProxy);
			return (FennedorAspNetRuntimeProxy)domain.CreateInstanceFromAndUnwrap(type.Assembly.Location, type.FullName);
		}

		public static void Stop(FennedorAspNetRuntimeProxy proxy)
		{
			if (proxy != null)
			{
				AppDomain.Unload(proxy.Domain);
			}
		}

		public AppDomain Domain
		{
			get { return AppDomain.CurrentDomain; }
		}

		public override object InitializeLifetimeService()
		{
			return null;
		}

		/// <summary>
		/// Runs one page and writes what it renders to the writer; waits until the request ends.
		/// </summary>
		public void ProcessRequest(string page, string query, byte[] postBytes, string contentType, TextWriter writer)
		{
			Request request = new Request(page, query ?? "", postBytes, contentType, writer);
			HttpRuntime.ProcessRequest(request);
			request.Done.WaitOne();
			writer.Flush();
		}

		private class Request : SimpleWorkerRequest
		{
			private readonly byte[] body;
			private readonly string contentType;

			public readonly ManualResetEvent Done = new ManualResetEvent(false);

			public Request(string page, string query, byte[] body, string contentType, TextWriter writer)
				: base(page, query, writer)
			{
				this.body = body;
				this.contentType = contentType;
			}

			public override string GetHttpVerbName()
			{
				return body == null ? "GET" : "POST";
			}

			public override string GetKnownRequestHeader(int index)
			{
				if (body != null && index == HeaderContentType)
				{
					return contentType;
				}
				if (body != null && index == HeaderContentLength)
				{
					return body.Length.ToString();
				}
				return base.GetKnownRequestHeader(index);
			}

			public override byte[] GetPreloadedEntityBody()
			{
				return body;
			}

			public override bool IsEntireEntityBodyIsPreloaded()
			{
				return body != null;
			}

			public override void EndOfRequest()
			{
				base.EndOfRequest();
				Done.Set();
			}
		}
	}
}
