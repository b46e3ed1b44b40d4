/*
 * Runs FennedorDataBase and the two persistence classes against a live MariaDB whose host, port,
 * name, user and password come from SELMELOR_TEST_DB_* environment variables. Each test writes INI
 * text with a [Log] section and a [Test Database] section and initialises a new context from it
 * through TestSupport. It then fetches the database "Test". Tables get random names, so runs that
 * share one database do not collide.
 */
using System;
using System.IO;
using System.Linq;
using Fennedor.Common.Context;
using Fennedor.Common.Persistence;
using Xunit;

namespace SelmelorTests
{
	/// <summary>
	/// Databases and settings persistence against the MariaDB named by SELMELOR_TEST_DB_*.
	/// </summary>
	public class DatabaseTests
	{
		/// <summary>
		/// Gives null for an unset variable, and string concatenation turns that null into empty
		/// text in the login lines.
		/// </summary>
		static string Env(string name)
		{
			return Environment.GetEnvironmentVariable("SELMELOR_TEST_DB_" + name);
		}

		/// <summary>
		/// Writes one key=value line per setting. The password is passed in so that the encrypted
		/// case can put Crypt output in its place.
		/// </summary>
		static string Login(string password)
		{
			return "Host=" + Env("HOST") + "\nPort=" + Env("PORT") + "\nUseDatabase=" + Env("NAME") +
				"\nUser=" + Env("USER") + "\nPassword=" + password + "\n";
		}

		/// <summary>
		/// A new context whose [Test Database] section has the given login lines; logs go to logPath.
		/// </summary>
		static FennedorContext Init(string login, string logPath = null, string log = "")
		{
			// The extra log lines go inside [Log] before [Test Database] begins. Without logPath,
			// each context logs to a new folder.
			string ini = "[Log]\nLogPath=" + (logPath ?? TestSupport.NewFolder()) + "\n" + log +
				"[Test Database]\nDriver=MySQL\n" + login;
			return TestSupport.InitContext("DatabaseTest", ini);
		}

		static FennedorDataBase Connect()
		{
			return Init(Login(Env("PASSWORD"))).GetDataBase("Test");
		}

		/// <summary>
		/// Creates a Name/Value table unique to this run and returns its name.
		/// </summary>
		static string NewTable(FennedorDataBase db)
		{
			// ToString("N") gives 32 hex digits with no dashes, so the result, "t_" plus 32
			// digits, is a valid unquoted table name.
			string table = "t_" + Guid.NewGuid().ToString("N");
			db.ExecuteSchema("CREATE TABLE " + table + " (Name VARCHAR(64), Value VARCHAR(255))");
			return table;
		}

		static long Count(FennedorDataBase db, string table)
		{
			// Convert.ToInt64 turns whatever numeric type COUNT(*) comes back as into a long, so
			// the asserts can compare it with 2L or 0L.
			return Convert.ToInt64(db.ExecuteScalar("SELECT COUNT(*) FROM " + table));
		}

		[Theory]
		[InlineData("plain")]
		[InlineData("encrypted")]
		[InlineData("connection string")]
		public void IniDatabaseSectionConnects(string kind)
		{
			// Covers three login forms: the plain password, the password encrypted by Crypt, and a
			// full MySQL connection string in place of the separate keys.
			string login = kind == "plain" ? Login(Env("PASSWORD"))
				: kind == "encrypted" ? Login(Fennedor.Common.Crypt.Crypt.Encrypt(Env("PASSWORD")))
				: "ConnectionString=Server=" + Env("HOST") + ";Port=" + Env("PORT") + ";Database=" + Env("NAME") +
					";Uid=" + Env("USER") + ";Pwd=" + Env("PASSWORD") + "\n";
			FennedorDataBase db = Init(login).GetDataBase("Test");
			Assert.True(db.IsConnected());
			// The session must be on the configured database, not just connected.
			Assert.Equal(Env("NAME"), db.ExecuteScalar("SELECT DATABASE()"));
		}

		[Fact]
		public void StatementsGoToTheirMethods()
		{
			FennedorDataBase db = Connect();
			string table = NewTable(db);
			// Each method accepts only its own kind of statement. A DELETE sent through the query
			// methods, or a SELECT through ExecuteNonQuery, throws.
			Assert.Equal(1, db.ExecuteNonQuery("INSERT INTO " + table + " VALUES ('a', '1')"));
			Assert.Equal(1, db.ExecuteNonQuery("INSERT INTO " + table + " VALUES ('b', '2')"));
			Assert.Equal(new[] { "a", "b" }, db.Execute("SELECT * FROM " + table + " ORDER BY Name").Select(m => m.GetValue("Name")));
			Assert.Equal("2", db.ExecuteSingle("SELECT Value FROM " + table + " WHERE Name = 'b'").GetValue("Value"));
			Assert.Equal(2L, Count(db, table));
			string delete = "DELETE FROM " + table;
			Assert.Throws<FennedorDataBaseException>(() => db.Execute(delete));
			Assert.Throws<FennedorDataBaseException>(() => db.ExecuteSingle(delete));
			Assert.Throws<FennedorDataBaseException>(() => db.ExecuteScalar(delete));
			Assert.Throws<FennedorDataBaseException>(() => db.ExecuteNonQuery("SELECT 1"));
			// With Delete false, DELETE is refused even through ExecuteNonQuery, and a newline or
			// a tab after DELETE must not get past the check.
			db.Delete = false;
			Assert.Throws<FennedorDataBaseException>(() => db.ExecuteNonQuery(delete));
			Assert.Throws<FennedorDataBaseException>(() => db.Execute("DELETE\nFROM " + table));
			Assert.Throws<FennedorDataBaseException>(() => db.ExecuteNonQuery("DELETE\tFROM " + table));
			// Still two rows, so none of the refused statements ran.
			Assert.Equal(2L, Count(db, table));
		}

		[Fact]
		public void TransactionRollsBackOrCommits()
		{
			FennedorDataBase db = Connect();
			string table = NewTable(db);
			// The transaction is a separate object, and the count is read through db, so only
			// committed rows are seen.
			FennedorDataBase transaction = db.BeginTransaction();
			Assert.NotSame(db, transaction);
			transaction.ExecuteNonQuery("INSERT INTO " + table + " VALUES ('a', '1')");
			transaction.RollbackTransaction();
			Assert.Equal(0L, Count(db, table));
			transaction = db.BeginTransaction();
			transaction.ExecuteNonQuery("INSERT INTO " + table + " VALUES ('a', '1')");
			transaction.CommitTransaction();
			Assert.Equal(1L, Count(db, table));

			// Reconnecting ends the open transaction, and later statements run on their own.
			transaction = db.BeginTransaction();
			transaction.Disconnect();
			transaction.Connect();
			transaction.ExecuteNonQuery("INSERT INTO " + table + " VALUES ('b', '2')");
			transaction.CommitTransaction();
			Assert.Equal(2L, Count(db, table));
		}

		[Fact]
		public void SchemaListsTablesAndFields()
		{
			FennedorDataBase db = Connect();
			string table = NewTable(db);
			// TablesMap is keyed by table name. Each entry maps a field name to a map whose Type
			// is the column type in lower case.
			FennedorMap fields = db.GetSchema().TablesMap.GetFennedorMap(table);
			Assert.Equal("varchar(64)", fields.GetFennedorMap("Name").GetValue("Type"));
			Assert.Equal("varchar(255)", fields.GetFennedorMap("Value").GetValue("Type"));
		}

		[Fact]
		public void VerifyConnectionReconnects()
		{
			FennedorDataBase db = Connect();
			db.Disconnect();
			// Verification goes through the context's database context, and it must reconnect this
			// same db object.
			FennedorContext.CurrentContext.DataBaseContext.VerifyConnection();
			Assert.True(db.IsConnected());
			Assert.True(db.VerifyConnection());
		}

		[Fact]
		public void DatabasePersistenceKeepsValues()
		{
			FennedorDataBase db = Connect();
			string table = NewTable(db);
			// A new instance on the same table must see the values, so they have to be stored in
			// the table and not only held in memory. The single quote in "it's" tests quoting.
			FennedorDatabasePersistence persistence = new FennedorDatabasePersistence(db, table);
			persistence.SetValue("a", "it's");
			persistence.SetValue("b", "2");
			Assert.Equal("it's", new FennedorDatabasePersistence(db, table).GetValue("a"));
			persistence.Remove("a");
			persistence = new FennedorDatabasePersistence(db, table);
			Assert.False(persistence.Exists("a"));
			Assert.True(persistence.Exists("b"));
		}

		[Fact]
		public void FilePersistenceKeepsValues()
		{
			// Same checks as the database case, but each new instance rereads the JSON file.
			string path = Path.Combine(TestSupport.NewFolder(), "Settings.json");
			FennedorFilePersistence persistence = new FennedorFilePersistence(path);
			persistence.SetValue("a", "it's");
			persistence.SetValue("b", "2");
			Assert.Equal("it's", new FennedorFilePersistence(path).GetValue("a"));
			persistence.Remove("a");
			persistence = new FennedorFilePersistence(path);
			Assert.False(persistence.Exists("a"));
			Assert.True(persistence.Exists("b"));
		}

		/// <summary>
		/// The text of the SQL log files in the folder.
		/// </summary>
		static string SqlLog(string folder)
		{
			// FileShare.ReadWrite lets the read succeed while the logger still has the file open
			// for writing.
			return string.Concat(Directory.GetFiles(folder, "*SQLLog*").Select(f =>
			{
				using (StreamReader reader = new StreamReader(new FileStream(f, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
				{
					return reader.ReadToEnd();
				}
			}));
		}

		[Fact]
		public void SqlLogWritesStatements()
		{
			string folder = TestSupport.NewFolder();
			// SQLLog=true goes into the [Log] section and turns on the SQL log in that folder.
			FennedorDataBase db = Init(Login(Env("PASSWORD")), folder, "SQLLog=true\n").GetDataBase("Test");
			db.ExecuteScalar("SELECT 'logged'");
			Assert.Contains("SELECT 'logged'", SqlLog(folder));
		}

		[Fact]
		public void DbDaoSetsDateFormat()
		{
			string folder = TestSupport.NewFolder();
			FennedorDataBase db = Init(Login(Env("PASSWORD")), folder, "SQLLog=true\n").GetDataBase("Test");
			FennedorMap request = new FennedorMap();
			request.SetValue("A", "x");
			request.SetValue("B", null);
			// The procedure call is expected to throw, and the log is read only afterwards, so the
			// statements it checks were logged even though the call failed.
			Assert.Throws<FennedorDataBaseException>(() => new FennedorDbDAO(db).ExecuteSP("Proc", request));
			Assert.Contains("SET DATEFORMAT ymd;", SqlLog(folder));
			// The null request value must appear as the parameter @B=NULL.
			Assert.Contains("@B=NULL", SqlLog(folder));
		}
	}
}
