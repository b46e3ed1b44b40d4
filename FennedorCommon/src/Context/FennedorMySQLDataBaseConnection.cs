/*
 * MySQL implementation of FennedorDataBaseConnection, built on MySql.Data. Init turns a
 * configuration map into a connection string and a connection pool, and Connect opens one main
 * connection that transactions run on. Outside a transaction, each query method borrows a pool
 * connection and returns it in a finally block. Inside a transaction, it uses the main connection
 * so its statements take part in that transaction. Disconnect closes the main connection, forgets
 * any transaction and disposes every pooled connection.
 */
using MySql.Data.MySqlClient;
using Fennedor.Common.Util;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace Fennedor.Common.Context
{
	public class FennedorMySQLDataBaseConnection : FennedorDataBaseConnection
	{
		private string connectionString;
		/// <summary>
		/// -1 means no timeout is set on commands, which keeps the driver default; any value of 0
		/// or more is applied to each command.
		/// </summary>
		private int sqlCommandTimeoutSeconds;
		private MySqlConnection connection;
		/// <summary>
		/// Set only between BeginTransaction and Commit or Rollback, or until Connect or Disconnect
		/// drops it; whether it is set decides which connection the queries use.
		/// </summary>
		private MySqlTransaction transaction;
		private FennedorMySQLConnectionPool connectionPool;

		public FennedorMySQLDataBaseConnection()
		{
			connectionString = null;
			sqlCommandTimeoutSeconds = -1;
			connection = null;
			transaction = null;
			connectionPool = null;
		}

		public override FennedorDataBaseConnection Clone()
		{
			// The copy gets the connection string and the timeout but no pool, so it runs every
			// query on its own main connection until Init is called.
			return new FennedorMySQLDataBaseConnection()
			{
				SQLCommandTimeoutSeconds = this.sqlCommandTimeoutSeconds,
				connectionString = this.connectionString,
			};
		}
		public override void Init(FennedorMap databaseConfigMap)
		{
			string host = (string)databaseConfigMap["Host"];
			string port = (string)databaseConfigMap["Port"];
			string databaseName = (string)databaseConfigMap["UseDatabase"];
			string user = (string)databaseConfigMap["User"];
			string password = (string)databaseConfigMap["Password"];
			// A non-blank ConnectionString entry wins, and the separate Host, Port, UseDatabase,
			// User and Password entries are then ignored.
			string connectionString = (string)databaseConfigMap["ConnectionString"];
			if (StringUtil.IsTrimmedEmptyOrNull(connectionString))
			{

				MySqlConnectionStringBuilder connectionStringBuilder = new MySqlConnectionStringBuilder();
				connectionStringBuilder.Server = host;
				if (!StringUtil.IsTrimmedEmptyOrNull(port))
				{
					// A blank port leaves the builder's default, and a non-numeric one makes
					// Convert.ToUInt32 throw.
					connectionStringBuilder.Port = System.Convert.ToUInt32(port);
				}
				connectionStringBuilder.UserID = user;
				connectionStringBuilder.Password = password;
				connectionStringBuilder.Database = databaseName;

				connectionString = connectionStringBuilder.ToString();
			}
			// Init resets any timeout set earlier.
			sqlCommandTimeoutSeconds = -1;
			this.connectionString = connectionString;
			this.connectionPool = new FennedorMySQLConnectionPool(this.connectionString);
		}
		public override void Connect()
		{
			if (connection != null)
			{
				connection.Dispose();
			}
			// A transaction of the old connection ends with it.
			transaction = null;
			connection = new MySqlConnection(connectionString);
			try
			{
				connection.Open();
			} catch(Exception exc)
			{
				// On a failed open the connection is released and set to null before rethrowing,
				// so IsConnected reports false.
				connection.Close();
				connection.Dispose();
				connection = null;
				throw exc;
			}
			if (connectionPool != null)
			{
				connectionPool.Connect();
			}
		}
		public override void Disconnect()
		{
			if (connection != null)
			{
				connection.Close();
				connection.Dispose();
			}
			connection = null;
			transaction = null;
			if (connectionPool != null)
			{
				connectionPool.Disconnect();
			}
		}
		public override bool IsConnected()
		{
			if (connection == null)
			{
				return false;
			}
			return (connection.State == ConnectionState.Open);
		}
		public override DbConnection GetConnection()
		{
			return connection;
		}
		public override object GetVersion()
		{
			return ExecuteScalar("SELECT VERSION()");
		}
		public override FennedorDataBaseSchema GetSchema()
		{
			FennedorDataBaseSchema dataBaseSchema = new FennedorDataBaseSchema();
			dataBaseSchema.Init(this);
			return dataBaseSchema;
		}
		public override FennedorMap ExecuteSingle(string sql)
		{
			// Inside a transaction the main connection has to be used; otherwise a pool connection
			// is borrowed here and given back in finally.
			MySqlConnection pickedConnection = connection;
			if (transaction == null)
			{
				if (connectionPool != null)
				{
					pickedConnection = connectionPool.AllocConnection();
				}
			}
			FennedorMap map = new FennedorMap();
			try
			{
				using (MySqlCommand command = new MySqlCommand(sql, pickedConnection, transaction))
				{
					if (sqlCommandTimeoutSeconds >= 0)
					{
						command.CommandTimeout = sqlCommandTimeoutSeconds;
					}
					using (MySqlDataReader reader = command.ExecuteReader())
					{
						if (reader.HasRows)
						{
							// Only the first row is read. An empty result gives an empty map, and
							// DBNull columns become null entries.
							reader.Read();
							for (int i = 0; i < reader.FieldCount; i++)
							{
								String fieldName = reader.GetName(i);
								object obj = null;
								if (!reader.IsDBNull(i))
								{
									obj = reader.GetValue(i);
								} else
								{
									obj = null;
								}
								map.SetValue(fieldName, obj);
							}
						}
					}
				}
				return map;
			}
			catch (Exception exc)
			{
				map.Clear();
				throw exc;
			}
			finally
			{
				if (transaction == null)
				{
					if (connectionPool != null)
					{
						connectionPool.FreeConnection(pickedConnection);
					}
				}
			}
		}
		public override List<FennedorMap> Execute(string sql)
		{
			MySqlConnection pickedConnection = connection;
			if (transaction == null)
			{
				if (connectionPool != null)
				{
					pickedConnection = connectionPool.AllocConnection();
				}
			}
			List<FennedorMap> ret = new List<FennedorMap>();
			try
			{
				using (MySqlCommand command = new MySqlCommand(sql, pickedConnection, transaction))
				{
					if (sqlCommandTimeoutSeconds >= 0)
					{
						command.CommandTimeout = sqlCommandTimeoutSeconds;
					}
					using (MySqlDataReader reader = command.ExecuteReader())
					{
						if (reader.HasRows)
						{
							// Column names are read once and reused for every row; each row
							// becomes its own map, in result order.
							List<String> fieldNameList = new List<string>();
							for (int i = 0; i < reader.FieldCount; i++)
							{
								fieldNameList.Add(reader.GetName(i));
							}
							string[] fieldNameArray = fieldNameList.ToArray();

							while (reader.Read())
							{
								FennedorMap map = new FennedorMap();
								for (int i = 0; i < fieldNameArray.Length; i++)
								{
									String fieldName = fieldNameArray[i];
									if (reader.IsDBNull(i))
									{
										map.SetValue(fieldName, null);
									} else
									{
										var val = reader.GetValue(i);
										map.SetValue(fieldName, val);
									}
								}
								ret.Add(map);
							}
						}
					}
				}
				return ret;
			} catch (Exception exc)
			{
				ret.Clear();
				throw exc;
			} finally
			{
				if (transaction == null)
				{
					if (connectionPool != null)
					{
						connectionPool.FreeConnection(pickedConnection);
					}
				}
			}
		}

		public override object ExecuteScalar(string sql, params object[] parameters)
		{
			MySqlConnection pickedConnection = connection;
			if (transaction == null)
			{
				if (connectionPool != null)
				{
					pickedConnection = connectionPool.AllocConnection();
				}
			}
			try
			{
				using (MySqlCommand command = new MySqlCommand(sql, pickedConnection, transaction))
				{
					if (sqlCommandTimeoutSeconds >= 0)
					{
						command.CommandTimeout = sqlCommandTimeoutSeconds;
					}
					// Arguments bind by position to @p0, @p1 and so on, so ExecuteScalar("SELECT
					// name FROM t WHERE id=@p0", 5) binds 5 to @p0.
					for (int i = 0; i < parameters.Length; i++)
					{
						command.Parameters.AddWithValue("@p" + i, parameters[i]);
					}
					return command.ExecuteScalar();
				}
			}
			catch (Exception exc)
			{
				throw exc;
			}
			finally
			{
				if (transaction == null)
				{
					if (connectionPool != null)
					{
						connectionPool.FreeConnection(pickedConnection);
					}
				}
			}
		}

		public override int ExecuteNonQuery(string sql)
		{
			MySqlConnection pickedConnection = connection;
			if (transaction == null)
			{
				if (connectionPool != null)
				{
					pickedConnection = connectionPool.AllocConnection();
				}
			}
			try
			{
				using (MySqlCommand command = new MySqlCommand(sql, pickedConnection, transaction))
				{
					if (sqlCommandTimeoutSeconds >= 0)
					{
						command.CommandTimeout = sqlCommandTimeoutSeconds;
					}
					return command.ExecuteNonQuery();
				}
			}
			catch (Exception exc)
			{
				throw exc;
			}
			finally
			{
				if (transaction == null)
				{
					if (connectionPool != null)
					{
						connectionPool.FreeConnection(pickedConnection);
					}
				}
			}
		}
		public override object OptimizeTable(string table)
		{
			return ExecuteScalar("optimize table " + table);
		}

		public override void BeginTransaction()
		{
			if (connection != null)
			{
				// Does nothing without a main connection or when a transaction is already open, so
				// transactions do not nest.
				if (transaction == null)
				{
					transaction = connection.BeginTransaction();
				}
			}
		}
		public override void CommitTransaction()
		{
			if (transaction != null)
			{
				transaction.Commit();
				// Clearing the field sends later queries back to pool connections.
				transaction = null;
			}
		}
		public override void RollbackTransaction()
		{
			if (transaction != null)
			{
				transaction.Rollback();
				transaction = null;
			}
		}
		public override bool VerifyConnection()
		{
			// First a separate, fresh connection is opened and closed to check that the server is
			// reachable. Then SELECT 1 runs through ExecuteScalar, which also exercises the pool
			// or the open transaction.
			MySqlConnection testConnection = new MySqlConnection(connectionString);
			try
			{
				testConnection.Open();
                testConnection.Close();
                testConnection.Dispose();
			}
			catch (Exception)
			{
                testConnection.Close();
                testConnection.Dispose();
                return false;
			}

			string sql = "SELECT 1";
			try
			{
				ExecuteScalar(sql);
			}
			catch (Exception)
			{
				return false;
			}
			return true;
		}

		public override int SQLCommandTimeoutSeconds
		{ get { return sqlCommandTimeoutSeconds; } set
			{
				sqlCommandTimeoutSeconds = value;
			}
		}

		public override FennedorMap MemoryMap
		{ get
			{
				FennedorMap map = new FennedorMap();
				// Reports the pool's idle and lent-out counts; after four connections are opened
				// and three returned, these are 3 and 1.
				map.SetValue("FreeConnections", connectionPool.GetFreeConnections());
				map.SetValue("UsedConnections", connectionPool.GetUsedConnections());
				return map;
			}
		}
	}
}
