/*
 * Keeps a named set of databases built from configuration and runs connect, disconnect, health
 * checks and reporting across all of them. Init reads every database key from a FennedorConfig.
 * For each key that has a '<key>_Database' section, it creates and initialises a FennedorDataBase
 * and stores it in the internal map. The other methods walk the stored keys, and when
 * SupportedDatabaseKeys is set they touch only the keys listed in it; null means all keys. Init
 * has to run first, because every other method only sees the databases it stored.
 */
using Fennedor.Common.Logger;
using Fennedor.Common.Util;
using System;

namespace Fennedor.Common.Context
{
	public class FennedorDataBaseContext
	{
		private bool readOnly;
		private string defaultKey;
		private int sqlCommandTimeoutSeconds;
		/// <summary>
		/// Stored databases, keyed by name; every loop in this class takes its keys from here.
		/// </summary>
		private FennedorMap fennedorMap;
		private string[] supportedDatabaseKeys;

		public FennedorDataBaseContext()
		{
			readOnly = false;
			defaultKey = "";
			fennedorMap = new FennedorMap();
			supportedDatabaseKeys = null;
		}

		/// <summary>
		/// GetDataBase, GetDataBaseKeys and the SQLCommandTimeoutSeconds setter ignore this filter
		/// and see every stored database.
		/// </summary>
		public string[] SupportedDatabaseKeys
		{
			get
			{
				return supportedDatabaseKeys;
			}
			set
			{
				supportedDatabaseKeys = value;
			}
		}

		public FennedorDataBase GetDataBase(string key = null)
		{
			if (key == null)
			{
				return (FennedorDataBase)fennedorMap[defaultKey];
			}
			return (FennedorDataBase)fennedorMap[key];
		}
		public string[] GetDataBaseKeys()
		{
			return fennedorMap.GetKeyArray();
		}
		public void Init(FennedorConfig fennedorConfig)
		{
			string[] databaseConfigKeys = fennedorConfig.GetDatabaseConfigKeys();
			foreach (String key in databaseConfigKeys)
			{
				if ((supportedDatabaseKeys == null) || (Array.IndexOf(supportedDatabaseKeys, key) >= 0))
				{
					FennedorDataBase fennedorDatabase = null;
					// A key with no '<key>_Database' section is skipped without any error.
					FennedorMap databaseConfigMap = fennedorConfig[key + "_Database"];
					if (databaseConfigMap != null)
					{
						fennedorDatabase = new FennedorDataBase(key);
						fennedorDatabase.Init(databaseConfigMap);
						fennedorMap.SetValue(fennedorDatabase.Name, fennedorDatabase);
					}
				}
			}
		}
		public void Connect()
		{
			FennedorConfig fennedorConfig = FennedorContext.CurrentContext.FennedorConfig;
			string[] databaseKeys = fennedorMap.GetKeyArray();
			foreach (String key in databaseKeys)
			{
				if ((supportedDatabaseKeys == null) || (Array.IndexOf(supportedDatabaseKeys, key) >= 0)) {
					FennedorDataBase fennedorDatabase = (FennedorDataBase)fennedorMap[key];
					try
					{
						fennedorDatabase.Connect();
					} catch (Exception exc)
					{
						FennedorLogger.LogException(exc);
						// A failure on a master database is logged, stops the loop and reaches the
						// caller. Failures on other databases are only logged, so the remaining
						// databases still get their Connect.
						if (fennedorDatabase.Master)
						{
							throw exc;
						}
					}
				}
			}
		}
		public void Disconnect()
		{
			FennedorConfig fennedorConfig = FennedorContext.CurrentContext.FennedorConfig;
			string[] databaseKeys = fennedorMap.GetKeyArray();
			foreach (String key in databaseKeys)
			{
				if ((supportedDatabaseKeys == null) || (Array.IndexOf(supportedDatabaseKeys, key) >= 0))
				{
					FennedorMap databaseConfigMap = fennedorConfig[key + "_Database"];
					FennedorDataBase fennedorDatabase = (FennedorDataBase)fennedorMap[key];
					if (fennedorDatabase != null)
					{
						// Errors are swallowed so that one failing database cannot keep the others
						// from being disconnected.
						try
						{
							fennedorDatabase.Disconnect();
						}
						catch (Exception)
						{
						}
					}
				}
			}
		}
		/// <summary>
		/// Drops the stored databases without disconnecting them.
		/// </summary>
		public void Destroy()
		{
			fennedorMap.Clear();
		}
		/// <summary>
		/// Because Connect rethrows for a master database, a Reconnect can leave the databases
		/// after it in key order disconnected.
		/// </summary>
		public void Reconnect()
		{
			Disconnect();
			Connect();
		}
		public void VerifyConnection()
		{
			FennedorConfig fennedorConfig = FennedorContext.CurrentContext.FennedorConfig;
			string[] databaseKeys = fennedorMap.GetKeyArray();
			foreach (String key in databaseKeys)
			{
				if ((supportedDatabaseKeys == null) || (Array.IndexOf(supportedDatabaseKeys, key) >= 0))
				{
					FennedorDataBase fennedorDatabase = (FennedorDataBase)fennedorMap[key];
					// A database that reports not connected gets a disconnect-and-connect, and any
					// error is swallowed. The ping below runs in either case and can trigger a
					// second reconnect.
					if (!fennedorDatabase.IsConnected())
					{
						try
						{
							fennedorDatabase.Disconnect();
                            fennedorDatabase.Connect();
						} catch (Exception) { }
					}
					if (!fennedorDatabase.VerifyConnection())
					{
						try
						{
							fennedorDatabase.Disconnect();
							fennedorDatabase.Connect();
						}
						catch (Exception) { }
					}
				}
			}
		}
		/// <summary>
		/// Returns false at the first supported database that is not open or fails its ping; with
		/// no stored databases it returns true.
		/// </summary>
		public bool IsRealConnected()
		{
			FennedorConfig fennedorConfig = FennedorContext.CurrentContext.FennedorConfig;
			string[] databaseKeys = fennedorMap.GetKeyArray();
			foreach (String key in databaseKeys)
			{
				if ((supportedDatabaseKeys == null) || (Array.IndexOf(supportedDatabaseKeys, key) >= 0))
				{
					FennedorDataBase fennedorDatabase = (FennedorDataBase)fennedorMap[key];
					if (!fennedorDatabase.IsConnected())
					{
						return false;
					}
					if (!fennedorDatabase.VerifyConnection())
					{
						return false;
					}
				}
			}
			return true;
		}
		public bool IsRealConnected(FennedorDataBase fennedorDatabase)
		{
			if (!fennedorDatabase.IsConnected())
			{
				return false;
			}
			if (!fennedorDatabase.VerifyConnection())
			{
				return false;
			}
			return true;
		}

		public int SQLCommandTimeoutSeconds
		{
			get { return sqlCommandTimeoutSeconds; }
			set
			{
				sqlCommandTimeoutSeconds = value;
				// Pushes the new value to every database stored so far, regardless of
				// SupportedDatabaseKeys; databases added by a later Init are not updated.
				string[] databaseKeys = GetDataBaseKeys();
				if (databaseKeys != null)
				{
					foreach (String key in databaseKeys)
					{
						FennedorDataBase fennedorDataBase = GetDataBase(key);
						if (fennedorDataBase != null)
						{
							fennedorDataBase.SQLCommandTimeoutSeconds = sqlCommandTimeoutSeconds;
						}
					}
				}
			}
		}
		public string Version
		{
			get
			{
				String versionString = "";
				FennedorConfig fennedorConfig = FennedorContext.CurrentContext.FennedorConfig;
				string[] databaseKeys = fennedorMap.GetKeyArray();
				foreach (String key in databaseKeys)
				{
					if ((supportedDatabaseKeys == null) || (Array.IndexOf(supportedDatabaseKeys, key) >= 0))
					{
						FennedorDataBase fennedorDatabase = (FennedorDataBase)fennedorMap[key];
						// Versions are joined with ';', so two databases reporting 8.0.1 and 5.7.2
						// give '8.0.1;5.7.2'.
						if (!StringUtil.IsEmptyOrNull(versionString)) {
							versionString += ";";
						}
						versionString += fennedorDatabase.GetVersion();
					}
				}
				return versionString;
			}
		}
		public FennedorMap MemoryMap
		{
			get
			{
				FennedorMap map = new FennedorMap();
				FennedorConfig fennedorConfig = FennedorContext.CurrentContext.FennedorConfig;
				string[] databaseKeys = fennedorMap.GetKeyArray();
				foreach (String key in databaseKeys)
				{
					if ((supportedDatabaseKeys == null) || (Array.IndexOf(supportedDatabaseKeys, key) >= 0))
					{
						FennedorDataBase fennedorDatabase = (FennedorDataBase)fennedorMap[key];
						// Builds a nested map in which each supported database key maps to that
						// database's own MemoryMap.
						FennedorMap m = fennedorDatabase.MemoryMap;
						map.SetValue(key, m);
					}
				}
				return map;
			}
		}
	}
}
