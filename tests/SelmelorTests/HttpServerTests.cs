/*
 * Runs a real FennedorHttpServer on a loopback port in each test through Site and sends requests
 * to it with HttpClient, WebClient or a raw TCP socket. Site writes a small document root and
 * installs a ProgramContext as FennedorContext.CurrentContext. It then clears the static current
 * server, fills the server context, registers the /hello command and starts the server. Dispose
 * stops the server and clears the static again. ServerReset reaches the protected static,
 * TextCommand can fail before or after writing, and TestAuthenticate answers with a switchable
 * flag. The tests cover static files and escape from the root, command errors, cookie sessions and
 * idle cleanup, not-found replies, authentication, application-root redirects, a failing async
 * command and aspx pages.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using Fennedor.Authenticate;
using Fennedor.Common.Command;
using Fennedor.Common.Context;
using Fennedor.Common.Server;
using Xunit;

namespace SelmelorTests
{
	public class HttpServerTests
	{
		/// <summary>
		/// A program's context: it holds the HTTP server context.
		/// </summary>
		class ProgramContext : FennedorContext
		{
			public ProgramContext(FennedorHttpServerContext serverContext)
			{
				// Fills the inherited server-context field from the argument, linking this site's
				// server context to the context set as current.
				httpServerContext = serverContext;
			}
		}

		/// <summary>
		/// Forgets the current server, so each test makes its own.
		/// </summary>
		class ServerReset : FennedorServer
		{
			/// <summary>
			/// Never instantiated; the class only derives from FennedorServer so that Clear can
			/// reach the protected static currentServer.
			/// </summary>
			ServerReset() : base(null)
			{
			}

			public static void Clear()
			{
				currentServer = null;
			}
		}

		class TextCommand : FennedorCommandAdapter
		{
			/// <summary>
			/// When set, Execute throws before writing anything.
			/// </summary>
			public bool Fail;
			/// <summary>
			/// When set, Execute writes "ran" and then throws, so the reply has already begun when
			/// the error comes.
			/// </summary>
			public bool FailAfterWriting;

			/// <summary>
			/// Both flags are copied so a clone fails the same way as the registered command.
			/// Assign carries the base class's state, such as Allowed.
			/// </summary>
			public override ICommand Clone()
			{
				TextCommand command = new TextCommand();
				command.Fail = Fail;
				command.FailAfterWriting = FailAfterWriting;
				return command.Assign(this);
			}

			public override void Execute(object request, object response)
			{
				if (Fail)
				{
					throw new InvalidOperationException("fails");
				}
				byte[] bytes = Encoding.UTF8.GetBytes("ran");
				((HttpListenerResponse)response).OutputStream.Write(bytes, 0, bytes.Length);
				if (FailAfterWriting)
				{
					throw new InvalidOperationException("fails midway");
				}
			}
		}

		class TestAuthenticate : IAuthenticate
		{
			public bool Accept;

			/// <summary>
			/// Gives whatever Accept holds at call time.
			/// </summary>
			public bool Authenticate(ICommand command, object request, object response)
			{
				return Accept;
			}

			/// <summary>
			/// Returns the same instance, so setting Accept after registering still changes what
			/// later requests see.
			/// </summary>
			public IAuthenticate Clone()
			{
				return this;
			}

			Factoryable Factoryable.Clone()
			{
				return this;
			}
		}

		/// <summary>
		/// A started server on a free loopback port over a fresh document root, set up as a program does.
		/// </summary>
		class Site : IDisposable
		{
			public readonly string Root = TestSupport.NewFolder();
			public readonly FennedorHttpServerContext Context = new FennedorHttpServerContext();
			public readonly FennedorServer Server;
			public readonly string Url;
			/// <summary>
			/// Cookies are off so each request sends only the Cookie header a test passes in.
			/// Redirects are off so a 302 reaches the test instead of being followed.
			/// </summary>
			public readonly HttpClient Client = new HttpClient(new HttpClientHandler { UseCookies = false, AllowAutoRedirect = false });

			public Site(string applicationRoot = "")
			{
				int port = TestSupport.FreePort();
				Url = "http://127.0.0.1:" + port;
				File.WriteAllText(Path.Combine(Root, "index.html"), "root index");
				Directory.CreateDirectory(Path.Combine(Root, "sub"));
				File.WriteAllText(Path.Combine(Root, "sub", "index.html"), "sub index");
				File.WriteAllText(Path.Combine(Root, "style.css"), "body {}");
				// The current context is set before the server is fetched, and ServerReset.Clear
				// runs before GetCurrentServer so this site gets a new server.
				FennedorContext.CurrentContext = new ProgramContext(Context);
				Context.ApplicationRoot = applicationRoot;
				Context.DocumentRoot = Root;
				Context.ListPorts = new string[] { port.ToString() };
				Context.DirectoryIndex = new string[] { "index.html" };
				Context.HomeUrl = Url;
				ServerReset.Clear();
				Server = FennedorHttpServer.GetCurrentServer(Context);
				Server.Init();
				Context.CommandFactory = new FennedorCommandFactory();
				Context.CommandFactory.Init();
				// Allowed is true, so /hello runs without any authenticator.
				Context.CommandFactory.AddCommand("/hello", new TextCommand { Allowed = true });
				Context.AuthenticateFactory = new FennedorAuthenticateFactory();
				// Start comes last, after the command and authenticate factories are on the
				// context.
				Server.Start();
			}

			public HttpResponseMessage Get(string path, string header = null, string value = null)
			{
				HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, Url + path);
				if (header != null)
				{
					request.Headers.Add(header, value);
				}
				// Blocks on Result so each helper returns a finished response.
				return Client.SendAsync(request).Result;
			}

			public string Text(string path, string header = null, string value = null)
			{
				return Get(path, header, value).Content.ReadAsStringAsync().Result;
			}

			public void Dispose()
			{
				// Clearing after Stop leaves no server behind for the next test's Site.
				Server.Stop();
				ServerReset.Clear();
				Client.Dispose();
			}
		}

		[Fact]
		public void ServesFilesAndFolderIndexInsideRootOnly()
		{
			using (Site site = new Site())
			{
				// secret.txt sits in the parent of the document root, outside what the server may
				// serve.
				File.WriteAllText(Path.Combine(Path.GetDirectoryName(site.Root), "secret.txt"), "secret");
				HttpResponseMessage css = site.Get("/style.css");
				Assert.Equal("text/css", css.Content.Headers.ContentType.MediaType);
				Assert.Equal("body {}", css.Content.ReadAsStringAsync().Result);
				for (int i = 0; i < 5; i++)
				{
					// Each request on the kept-alive connection gets the file again.
					using (WebClient client = new WebClient())
					{
						Assert.Equal("body {}", client.DownloadString(site.Url + "/style.css"));
					}
				}
				Assert.Equal("sub index", site.Text("/sub/"));
				// The request goes over a raw socket because System.Uri would collapse "/../"
				// before sending, and the server would never see the escape attempt.
				Assert.DoesNotContain("secret", RawGet(site.Url, "/../secret.txt"));
			}
		}

		/// <summary>
		/// Sends one GET with the path exactly as given and Connection: close, then reads until the
		/// server closes the socket.
		/// </summary>
		static string RawGet(string url, string path)
		{
			Uri uri = new Uri(url);
			using (TcpClient client = new TcpClient(uri.Host, uri.Port))
			{
				NetworkStream stream = client.GetStream();
				byte[] request = Encoding.ASCII.GetBytes("GET " + path + " HTTP/1.1\r\nHost: " + uri.Authority + "\r\nConnection: close\r\n\r\n");
				stream.Write(request, 0, request.Length);
				return new StreamReader(stream).ReadToEnd();
			}
		}

		[Fact]
		public void RunsCommandsAndAnswers500WhenOneThrows()
		{
			using (Site site = new Site())
			{
				site.Context.CommandFactory.AddCommand("/boom", new TextCommand { Allowed = true, Fail = true });
				Assert.Equal("ran", site.Text("/hello"));
				// A command that throws before writing must answer 500.
				Assert.Equal(HttpStatusCode.InternalServerError, site.Get("/boom").StatusCode);
			}
		}

		[Fact]
		public void KeepsSessionsByCookieAndDropsIdleOnes()
		{
			using (Site site = new Site())
			{
				// A first request without a cookie must get exactly one Set-Cookie carrying the
				// session id key.
				string cookie = site.Get("/hello").Headers.GetValues("Set-Cookie").Single();
				Assert.StartsWith(FennedorHttpServerContext.FENNEDOR_SESSION_ID_KEY + "=", cookie);
				// Takes the part before ';' and then the part after '=', so "KEY=abc; path=/"
				// gives "abc".
				string sessionId = cookie.Split(';')[0].Split('=')[1];
				// Sending the cookie back must not start a new session, and the map must then hold
				// only this id.
				Assert.False(site.Get("/hello", "Cookie", cookie.Split(';')[0]).Headers.Contains("Set-Cookie"));
				Assert.Equal(new string[] { sessionId }, site.Context.SessionMap.GetKeyArray());

				// A request without a cookie creates a second session. The first one's last access
				// is then set 21 minutes (1,260,000 ms) back, so cleanup should remove it and keep
				// the new one.
				site.Get("/hello");
				FennedorHttpSession idle = (FennedorHttpSession)site.Context.SessionMap.GetValue(sessionId);
				idle.SessionMap.SetValue("lastAccessTimeStampMillis", DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() - 21 * 60 * 1000);
				site.Context.CleanupSessions();
				Assert.Equal(1, site.Context.SessionMap.Count);
				Assert.False(site.Context.SessionMap.HasKey(sessionId));
			}
		}

		[Fact]
		public void NotFoundAnswersJsonToScriptsAndTheIndexToOthers()
		{
			using (Site site = new Site())
			{
				// With the XMLHttpRequest header a missing path answers a JSON failure, and
				// without it the root index page is served.
				Assert.Contains("\"failure\"", site.Text("/missing", "X-Requested-With", "XMLHttpRequest"));
				Assert.Equal("root index", site.Text("/missing"));
			}
		}

		[Fact]
		public void CommandNotAllowedNeedsAnAcceptingAuthenticator()
		{
			using (Site site = new Site())
			{
				// A command left with Allowed false is refused with no authenticator, still
				// refused by one that rejects, and runs once that one accepts.
				site.Context.CommandFactory.AddCommand("/secure", new TextCommand());
				Assert.Equal(HttpStatusCode.Forbidden, site.Get("/secure").StatusCode);
				TestAuthenticate authenticate = new TestAuthenticate();
				site.Context.AuthenticateFactory.Add("test", authenticate);
				Assert.Equal(HttpStatusCode.Forbidden, site.Get("/secure").StatusCode);
				authenticate.Accept = true;
				Assert.Equal("ran", site.Text("/secure"));
			}
		}

		[Fact]
		public void RedirectsIntoTheApplicationRoot()
		{
			// With the application root "/app", each path outside it is answered with 302 to the
			// same path under /app, while "/app" itself serves the root index.
			using (Site site = new Site("/app"))
			{
				foreach (string path in new string[] { "/hello", "/sub/", "/index.html" })
				{
					HttpResponseMessage response = site.Get(path);
					Assert.Equal(HttpStatusCode.Found, response.StatusCode);
					Assert.EndsWith("/app" + path, response.Headers.Location.ToString());
				}
				Assert.Equal("ran", site.Text("/app/hello"));
				Assert.Equal("root index", site.Text("/app"));
			}
		}

		[Fact]
		public void AsyncCommandEndsAReplyThatFailsAfterItBegan()
		{
			using (Site site = new Site())
			{
				site.Context.CommandFactory.AddCommand("/half", new TextCommand { Allowed = true, FailAfterWriting = true });
				// A separate HttpListener on another free port receives the request, so the
				// command can be run by hand on that request's context.
				string url = "http://127.0.0.1:" + TestSupport.FreePort() + "/";
				HttpListener listener = new HttpListener();
				listener.Prefixes.Add(url);
				listener.Start();
				// The call is not awaited; GetContext below blocks until the request arrives.
				site.Client.GetAsync(url + "half");
				HttpListenerContext context = listener.GetContext();
				// /half writes and then throws. The test has no assertion and passes when Run
				// returns instead of throwing.
				new FennedorAsyncHttpCommand(site.Context, listener, context).Run();
				listener.Close();
			}
		}

		[Fact]
		public void RunsAspxPagesWithQueryFormAndUtf8()
		{
			using (Site site = new Site())
			{
				// The page echoes query value q and form field f around a literal "été", which
				// checks UTF-8 in the source, the query and the form.
				File.WriteAllText(Path.Combine(site.Root, "page.aspx"), "<%@ Page Language=\"C#\" %>q=<%= Request.QueryString[\"q\"] %> f=<%= Request.Form[\"f\"] %> été");
				// %C3%A9 is é in UTF-8, so q decodes to "été" and f is empty on a GET.
				Assert.Equal("q=été f= été", site.Text("/page.aspx?q=%C3%A9t%C3%A9").Trim());
				// A POST carries f and no query, so q is empty.
				HttpResponseMessage response = site.Client.PostAsync(site.Url + "/page.aspx", new FormUrlEncodedContent(new[] { new System.Collections.Generic.KeyValuePair<string, string>("f", "€uro") })).Result;
				Assert.Equal("q= f=€uro été", response.Content.ReadAsStringAsync().Result.Trim());

				// A host that fails gives 500, not the page's source.
				FennedorAspNetRuntimeProxy.Stop(site.Context.AspNet);
				response = site.Get("/page.aspx");
				Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
				Assert.DoesNotContain("Page Language", response.Content.ReadAsStringAsync().Result);
			}
		}
	}
}
