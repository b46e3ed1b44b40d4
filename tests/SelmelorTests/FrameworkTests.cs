/*
 * Exercises Fennedor.Common pieces with one independent test each. The tests cover ini loading
 * with plain and encrypted passwords and log defaults, a JSON file map round trip, deep cloning
 * and map paths over parsed JSON. They also cover the JSON and cookie parsers, reflection paths,
 * command-line args, a writer that copies to two targets, and the function-call parser. Most tests
 * build their input inline and check the result in one or two assertions, sometimes joining
 * several values into one string so a single comparison covers them.
 */
using System.Collections.Generic;
using System.IO;
using Fennedor.Common.Context;
using Fennedor.Common.Crypt;
using Fennedor.Common.Function;
using Fennedor.Common.Logger;
using Fennedor.Common.Parser;
using Fennedor.Common.Runner;
using Fennedor.Common.Util;
using Xunit;

namespace SelmelorTests
{
	public class FrameworkTests
	{
		[Fact]
		public void IniLoadsSectionsPasswordsAndLogDefaults()
		{
			string ini = Path.Combine(TestSupport.NewFolder(), "Test.ini");
			// The ini mixes a comment line, a plain password and one stored through Crypt.Encrypt,
			// so the test can check that reading gives back the decrypted text.
			File.WriteAllText(ini, "; comment\n[Log]\nLogPath=TestLog\n[Plain Database]\nDriver=MySQL\nPassword=secret\n"
				+ "[Crypted Database]\nPassword=" + Crypt.Encrypt("hidden") + "\n[Other]\nKey = Value\n");
			new FennedorRunner("FrameworkTest");
			FennedorConfig config = new FennedorConfig();
			config.LoadConfig(null, ini);

			// The expected keys are the database section names without their " Database" word.
			// Lookups then use the full name with the space turned into an underscore, as in
			// "Plain_Database".
			Assert.Equal(new[] { "Crypted", "Plain" }, Sorted(config.GetDatabaseConfigKeys()));
			Assert.Equal("secret", config["Plain_Database"].GetValue("Password"));
			Assert.Equal("hidden", config["Crypted_Database"].GetValue("Password"));
			Assert.Equal("MySQL", config["Plain_Database"].GetValue("Driver"));
			Assert.Equal("Value", config["Other"].GetValue("Key"));
			// The [Log] section sets only LogPath, so LogLevel and MaxLogFileSize must come from
			// defaults filled in while loading.
			Assert.Equal(LogLevel.INFORMATION, config["Log"].GetValue("LogLevel"));
			Assert.Equal(FennedorIniConstants.LOGFILE_MAXSIZE_KB, config["Log"].GetValue("MaxLogFileSize"));
		}

		[Fact]
		public void FileMapSavesAndLoadsNestedValues()
		{
			string path = Path.Combine(TestSupport.NewFolder(), "map.json");
			FennedorFileMap map = new FennedorFileMap(path);
			FennedorMap inner = new FennedorMap();
			// A quote and a backslash in one value check that saving escapes both and loading
			// undoes it.
			inner.SetValue("quote", "a\"b\\c");
			map.SetValue("inner", inner);
			map.SetValue("list", new List<object> { "x", new List<object> { "y" } });
			// Paths ending in a backslash check that the trailing backslash is not read back as
			// escaping the closing quote.
			map.SetValue("inbox", "D:\\Pager\\in\\");
			map.SetValue("outbox", "D:\\Pager\\out\\");
			map.Save();

			FennedorFileMap loaded = new FennedorFileMap(path);
			Assert.Equal("a\"b\\c", loaded.GetFennedorMap("inner").GetValue("quote"));
			Assert.Equal(new List<object> { "x", new List<object> { "y" } }, loaded.GetValue("list"));
			Assert.Equal("D:\\Pager\\in\\ D:\\Pager\\out\\", loaded.GetValue("inbox") + " " + loaded.GetValue("outbox"));
		}

		[Fact]
		public void DeepCloneCopiesListsInListsOnce()
		{
			FennedorMap map = new FennedorMap();
			map.SetValue("list", new List<object> { new List<object> { "a", "b" } });
			// The list holds a list, so the clone must copy the inner list too and still compare
			// equal to the source.
			Assert.Equal(map.GetValue("list"), map.DeepClone().GetValue("list"));
		}

		[Fact]
		public void MapPathFindsValuesInJson()
		{
			FennedorMapJSONParser parser = new FennedorMapJSONParser();
			parser.Parse(new StringReader("{\"a\":{\"b\":\"1\"},\"list\":[{\"name\":\"bar\",\"x\":\"2\"},{\"name\":\"foo\",\"x\":\"3\",\"pump\":{\"state\":\"off\"}}]}"));
			FennedorMap map = parser.FennedorMap;

			Assert.Equal("1", new FennedorMapPath("a.b").GetValue(map));
			// "name[foo]" selects the list element whose name is foo, and the path then goes on
			// into that element. With baz nothing matches and the result is null.
			Assert.Equal("3", new FennedorMapPath("list.name[foo].x").GetValue(map));
			Assert.Equal("off", new FennedorMapPath("list.name[foo].pump.state").GetValue(map));
			Assert.Equal("foo", ((FennedorMap)new FennedorMapPath("list.name[foo]").GetValue(map)).GetValue("name"));
			Assert.Null(new FennedorMapPath("list.name[baz].x").GetValue(map));
		}

		[Fact]
		public void JsonParserReadsTopLevelArray()
		{
			FennedorMapJSONParser parser = new FennedorMapJSONParser();
			parser.Parse(new StringReader("[\"a\"]"));
			// A top-level array gives no map, so FennedorMap stays null.
			Assert.Null(parser.FennedorMap);
		}

		[Fact]
		public void JsonSkipsUnquotedValuesAndQuotesOnlyNullLiterals()
		{
			FennedorMapJSONParser parser = new FennedorMapJSONParser();
			// The unquoted number 1 comes before the other entries, so the test checks that
			// reading goes on past it to s and t.
			parser.Parse(new StringReader("{\"n\":1,\"s\":\"x\",\"t\":\"y\"}"));
			Assert.Equal("x y", parser.FennedorMap.GetValue("s") + " " + parser.FennedorMap.GetValue("t"));

			FennedorMap map = FennedorMapUtil.ParseJSON("{\"a\":\"nullable\",\"b\":null}");
			// Concatenating null would give an empty string, so "nullable null" shows b comes back
			// as the text "null".
			Assert.Equal("nullable null", map.GetValue("a") + " " + map.GetValue("b"));
		}

		[Fact]
		public void CookieParserKeepsEqualsInValues()
		{
			FennedorMapCookieParser parser = new FennedorMapCookieParser();
			// "token=YWI=" keeps everything after the first '=' as its value, and "flag" has no
			// '=' so it is not stored, leaving a count of 2.
			parser.Parse("a=1; token=YWI=; flag");
			Assert.Equal("1 YWI=", parser.FennedorMap.GetValue("a") + " " + parser.FennedorMap.GetValue("token"));
			Assert.Equal(2, parser.FennedorMap.Count);
		}

		/// <summary>
		/// Name gives a fixed value and Nothing gives null, so a reflection path can end at a value
		/// or run into null partway.
		/// </summary>
		public class Holder
		{
			public string Name { get { return "holder"; } }
			public object Nothing() { return null; }
		}

		[Fact]
		public void MapPathByReflectionEndsAtNull()
		{
			// The path reaches null at Nothing, and the rest of the walk must give null instead of
			// throwing on the missing Name.
			Assert.Null(new FennedorMapPath("Holder.Nothing.Name").GetValueByReflection(typeof(Holder).Assembly, new FennedorMap()));
			Assert.Equal("holder", new FennedorMapPath("Holder.Name").GetValueByReflection(typeof(Holder).Assembly, new FennedorMap()));
		}

		[Fact]
		public void ArgsKeepOptionValuesAsStrings()
		{
			// "-port" takes the next token as its value, and "name", which has no dash, is stored
			// under NO_KEY_ARG. "8080" therefore does not count as an arg of its own.
			FennedorContext context = TestSupport.InitContext("FrameworkTest", "", new[] { "-port", "8080", "name" });
			Assert.Equal("8080", context.GetArgsMap().GetValue("-port"));
			Assert.Equal("name", context.GetArgsMap().GetValue("NO_KEY_ARG"));
			Assert.False(context.HasArg("8080"));
			Assert.Equal(new List<string> { "-port", "8080", "name" }, context.GetArgsList());
		}

		[Fact]
		public void CombinedWriterCopiesTextToFile()
		{
			string path = Path.Combine(TestSupport.NewFolder(), "out.txt");
			StringWriter console = new StringWriter();
			// The writer is disposed before the file is read so that everything written has
			// reached it.
			using (CombinedWriter writer = new CombinedWriter(path, false, console))
			{
				writer.Write("text ");
				writer.WriteLine("line");
			}
			Assert.Equal("text line", File.ReadAllText(path).Trim());
			Assert.Equal("text line", console.ToString().Trim());
		}

		[Fact]
		public void FunctionCallParsesNameAndParameters()
		{
			FunctionCallParser parser = new FunctionCallParser();
			parser.Parse(new StringReader("f(a,b)"));
			Assert.Equal("f", parser.GetFunctionName());
			Assert.Equal(new List<string> { "a", "b" }, parser.GetParameterList());

			// The same parser is reused, so the second parse must replace the first one's name and
			// parameters, leaving an empty list for "g()".
			parser.Parse(new StringReader("g()"));
			Assert.Equal("g", parser.GetFunctionName());
			Assert.Empty(parser.GetParameterList());
		}

		/// <summary>
		/// Sorts the array in place and returns the same array, so keys can be compared whatever
		/// order the config gives them in.
		/// </summary>
		private static string[] Sorted(string[] values)
		{
			System.Array.Sort(values);
			return values;
		}
	}
}
