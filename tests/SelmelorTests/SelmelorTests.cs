/*
 * Tests for the Selmelor application. They start and stop its web front end on HOME, directly and
 * through the service decorator, and run log cleanup through Program.Main. They also cover how
 * settings persist and fall back, and the condition parser's events and operator nodes. Each test
 * first clears FennedorContext.CurrentContext, which is shared static state. TestSupport turns off
 * parallel test runs, so tests never race on that context or on port 8080.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using Fennedor.Common.Context;
using Fennedor.Common.Crypt;
using Fennedor.Common.Parser;
using Fennedor.Common.Runner;
using Fennedor.Common.Util;
using Selmelor;
using Selmelor.Context;
using Selmelor.Contents;
using Xunit;

namespace SelmelorTests
{
	public class SelmelorTests
	{
		private const string HOME = "http://localhost:8080/";

		/// <summary>
		/// Builds a context in a new scratch folder: an INI that sends logs to Log, the JSON
		/// config, then a runner named SelmelorTest. The current context is cleared before
		/// SelmelorContext.CurrentContext is read and the INI is loaded. Settings.json sits in the
		/// same folder, and the settings test reopens it from there to check what was saved.
		/// </summary>
		private static SelmelorContext InitSelmelorContext(string json)
		{
			string folder = TestSupport.NewFolder();
			File.WriteAllText(Path.Combine(folder, "Selmelor.ini"), "[Log]\nLogPath=Log\n");
			File.WriteAllText(Path.Combine(folder, SelmelorContext.JSON_CONFIG_FILE), json);
			new FennedorRunner("SelmelorTest");
			FennedorContext.CurrentContext = null;
			SelmelorContext context = SelmelorContext.CurrentContext;
			FennedorContext.InitContext(Path.Combine(folder, "Selmelor.ini"), "SelmelorTest");
			context.Settings = new SelmelorSettings(Path.Combine(folder, "Settings.json"));
			return context;
		}

		private static string Get(string url)
		{
			// A new WebClient is used for each call, and a refused connection surfaces as
			// WebException, which the after-stop checks expect.
			using (WebClient client = new WebClient())
			{
				return client.DownloadString(url);
			}
		}

		/// <summary>
		/// Start must make the Selmelor context the current Fennedor context, serve the index page
		/// and write at least one Selmelor_*.log file; Stop sits in finally so the port is freed
		/// even if an assertion fails.
		/// </summary>
		[Fact]
		public void StartServesIndexAndLogsUntilStopped()
		{
			FennedorContext.CurrentContext = null;
			SelmelorRunner runner = new SelmelorRunner();
			runner.Start();
			try
			{
				Assert.Same(FennedorContext.CurrentContext, SelmelorContext.CurrentContext);
				Assert.Contains("<h1>Selmelor</h1>", Get(HOME));
				Assert.NotEmpty(Directory.GetFiles(Path.Combine(PathUtil.GetUserPath(), "Selmelor", "Log"), "Selmelor_*.log"));
			}
			finally
			{
				runner.Stop();
			}
			Assert.Throws<WebException>(() => Get(HOME));
		}

		[Fact]
		public void ServiceDecoratorRunsTheRunnerUntilStopped()
		{
			FennedorContext.CurrentContext = null;
			FennedorServiceRunnerDecorator service = new FennedorServiceRunnerDecorator(new SelmelorRunner());
			// Building the decorator registers it as the current runner, in place of the wrapped
			// SelmelorRunner.
			Assert.Same(service, FennedorRunner.GetCurrentRunner());
			service.RunAsync();
			string page = null;
			// RunAsync may return before the page is served, so this polls up to 100 times with
			// 100 ms pauses, about 10 seconds at most.
			for (int i = 0; i < 100 && page == null; i++)
			{
				try { page = Get(HOME); } catch (WebException) { Thread.Sleep(100); }
			}
			service.StopService();
			Assert.Contains("<h1>Selmelor</h1>", page);
			Assert.Throws<WebException>(() => Get(HOME));
		}

		[Fact]
		public void CleanupDeletesLogsPastRetention()
		{
			string logFolder = Path.Combine(PathUtil.GetUserPath(), "Selmelor", "Log");
			Directory.CreateDirectory(logFolder);
			string old = Path.Combine(logFolder, "Selmelor_20-01-01a.log");
			File.WriteAllText(old, "old");
			// The file is backdated 61 days, so this passes only if the cleanup retention is
			// shorter than that.
			File.SetLastWriteTimeUtc(old, DateTime.UtcNow.AddDays(-61));
			FennedorContext.CurrentContext = null;
			Program.Main(new[] { "-cleanup" });
			Assert.False(File.Exists(old));
		}

		[Fact]
		public void SettingsKeepValuesFallBackAndStorePasswordsEncrypted()
		{
			// The JSON gives only the default host; GatewayPort still reads 1234, so the port
			// falls back to a value not taken from this JSON.
			SelmelorContext context = InitSelmelorContext("{\"defaultGatewayHost\":\"json.example\"}");
			SelmelorSettings settings = (SelmelorSettings)context.Settings;
			Assert.Equal("json.example", settings.GatewayHost);
			Assert.Equal("1234", settings.GatewayPort);
			settings.GatewayPassword = "secret";
			// The selected host is set before and after GatewaySelected becomes 2; after
			// reloading, GatewayHost reads one.example and SelectedGatewayHost reads two.example.
			settings.SelectedGatewayHost = "one.example";
			settings.GatewaySelected = "2";
			settings.SelectedGatewayHost = "two.example";
			// On reload the blank entry 5 is dropped and the rest are renumbered from 1 in key
			// order: 3 becomes Nr 1 and 7 becomes Nr 2.
			settings.Persistence.SetValue("StandardMessage_7", "seven");
			settings.Persistence.SetValue("StandardMessage_3", "three");
			settings.Persistence.SetValue("StandardMessage_5", " ");

			SelmelorSettings reloaded = new SelmelorSettings(Path.Combine(context.FennedorConfig.GetIniPath(null), "Settings.json"));
			Assert.Equal("secret", reloaded.GatewayPassword);
			// The raw stored value is encrypted, and Crypt.Decrypt turns it back into the plain
			// text.
			Assert.Equal("secret", Crypt.Decrypt(reloaded.GetSettingsValue(SelmelorSettings.SettingsKeyEnum.GatewayPassword)));
			Assert.Equal("two.example", reloaded.SelectedGatewayHost);
			Assert.Equal("one.example", reloaded.GatewayHost);
			List<FennedorMap> messages = reloaded.StandardMessages;
			Assert.Equal(new object[] { 1, "three", 2, "seven" }, new[] { messages[0].GetValue("Nr"), messages[0].GetValue("Text"), messages[1].GetValue("Nr"), messages[1].GetValue("Text") });
			Assert.Equal(2, messages.Count);
			Assert.ThrowsAny<Exception>(() => reloaded.SelectedSTyp = "4");
			Assert.ThrowsAny<Exception>(() => reloaded.SelectedAuth = "2");

			// A port that is not a number makes GetSelectedIntPort fall back to 1234.
			reloaded.SelectedGatewayPort = "x";
			Assert.Equal(1234, reloaded.GetSelectedIntPort());
			Assert.Equal("1234", reloaded.GatewayPort2);
		}

		/// <summary>
		/// Turns each parser event into a string: the expression text for expressions, the operator
		/// key for operators, and the event name for anything else.
		/// </summary>
		private static List<string> Events(string condition)
		{
			List<string> events = new List<string>();
			ConditionParser parser = new ConditionParser(condition);
			while (parser.HasNext())
			{
				ConditionParserEvent e = parser.GetNextEvent();
				Node node = parser.CurrentNode;
				events.Add(e == ConditionParserEvent.EXPRESSION_EVENT ? ((ExpressionNode)node).Expression : e == ConditionParserEvent.OPERATOR_EVENT ? node.Key : e.ToString());
			}
			return events;
		}

		[Fact]
		public void ConditionParserEmitsEventsAndTreeEvaluates()
		{
			Assert.Equal(new List<string> { "START_CONDITION_EVENT", "eq", "a", "b", "END_CONDITION_EVENT" }, Events("eq a b"));
			Assert.Equal(new List<string> { "START_CONDITION_EVENT", "not", "START_BRACKET_EVENT", "eq", "a", "b", "END_BRACKET_EVENT", "END_CONDITION_EVENT" }, Events("not (eq a b)"));
			Assert.Equal(new List<string> { "START_CONDITION_EVENT", "START_BRACKET_EVENT", "a", "END_BRACKET_EVENT", "END_CONDITION_EVENT" }, Events("(a)"));
			// A closing bracket with no opening one makes the parser throw ParserException.
			Assert.Throws<ParserException>(() => Events("a)"));

			OperatorEquals eq = new OperatorEquals();
			eq.Add(new ExpressionNode("a") { Value = "1" });
			eq.Add(new ExpressionNode("b") { Value = "1" });
			OperatorNot not = new OperatorNot();
			not.Add(eq);
			// Exists over a node whose value is the same as its own name counts as false.
			OperatorExists exists = new OperatorExists();
			exists.Add(new ExpressionNode("c") { Value = "c" });
			Assert.True(eq.IsTrue());
			Assert.False(not.IsTrue());
			Assert.False(exists.IsTrue());
		}
	}
}
