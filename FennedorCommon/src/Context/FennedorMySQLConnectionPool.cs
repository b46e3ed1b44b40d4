/*
 * Hands out open MySQL connections for one connection string and takes them back for reuse.
 * AllocConnection returns a free connection or opens a new one, and FreeConnection moves a
 * connection back; both work under a lock on the pool. There is no upper limit, so a new
 * connection is opened whenever none is free.
 */
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;

namespace Fennedor.Common.Context
{
	public class FennedorMySQLConnectionPool
	{
		private string connectionString;
		/// <summary>
		/// Each dictionary maps a connection to itself and serves as a set, one of idle connections
		/// and one of lent-out connections.
		/// </summary>
		private Dictionary<MySqlConnection, MySqlConnection> freeConnectionPool;
		private Dictionary<MySqlConnection, MySqlConnection> usedConnectionPool;

		public FennedorMySQLConnectionPool(string connectionString)
		{
			this.connectionString = connectionString;
			freeConnectionPool = new Dictionary<MySqlConnection, MySqlConnection>();
			usedConnectionPool = new Dictionary<MySqlConnection, MySqlConnection>();
		}

		/// <summary>
		/// Does nothing; connections are opened only on demand in AllocConnection.
		/// </summary>
		public void Connect()
		{
		}
		public void Disconnect()
		{
			lock (this)
			{
				foreach (MySqlConnection connection in freeConnectionPool.Keys)
				{
					connection.Dispose();
				}
				freeConnectionPool.Clear();
				// Lent-out connections are disposed as well, so callers still holding one lose it.
				foreach (MySqlConnection connection in usedConnectionPool.Keys)
				{
					connection.Dispose();
				}
				usedConnectionPool.Clear();
			}
		}

		public MySqlConnection AllocConnection()
		{
			MySqlConnection pickedConnection = null;

			lock (this)
			{
				if (freeConnectionPool.Count <= 0)
				{
					pickedConnection = new MySqlConnection(connectionString);
                    // Open runs before the connection is recorded, so a failed open leaves both
                    // sets unchanged.
                    pickedConnection.Open();
					usedConnectionPool[pickedConnection] = pickedConnection;
					return pickedConnection;
				}

				foreach (MySqlConnection connection in freeConnectionPool.Keys)
				{
					pickedConnection = connection;
					break;
				}
				usedConnectionPool[pickedConnection] = pickedConnection;
				freeConnectionPool.Remove(pickedConnection);
				return pickedConnection;
			}
		}

		public void FreeConnection(MySqlConnection connection)
		{
			lock (this)
			{
				usedConnectionPool.Remove(connection);
				freeConnectionPool[connection] = connection;
			}
		}

		public int GetFreeConnections()
		{
			return freeConnectionPool.Count;
		}

		public int GetUsedConnections()
		{
			return usedConnectionPool.Count;
		}
	}
}
