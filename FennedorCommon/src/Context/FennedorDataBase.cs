/*
 * Wraps one database connection in a named object that picks the driver, keeps the timeout and the
 * insert/update/delete flags, and checks each SQL string's leading keyword before running it. Read
 * methods refuse statements that start with insert, update or delete; ExecuteNonQuery accepts only
 * those and honours the flags; ExecuteSchema accepts only create, alter, grant or use. These
 * methods log the SQL first and wrap driver errors in FennedorDataBaseException with the database
 * name. Transactions run on a connected clone returned by BeginTransaction, which
 * CommitTransaction or RollbackTransaction on that clone then disconnects.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Fennedor.Common.Logger;
using Fennedor.Common.Util;

namespace Fennedor.Common.Context
{
    public class FennedorDataBase
    {

        //
        // database name
        //
        private string name;
        
        //
        // database config map
        //
        private FennedorMap databaseConfigMap;
        
        //
        // SQL Command Timeout (seconds)
        //
        private int sqlCommandTimeoutSeconds;

        //
        // the database connection instance
        //
        private FennedorDataBaseConnection databaseConnection;

        //
        // is master database
        //
        private bool master;

        //
        // database verification
        //
        private bool validate;

        //
        // operations:
        //
        private bool insert;
        private bool update;
        private bool delete;
    
        /// <summary>
        /// There is no connection or config map until Init runs, so Init must be called before
        /// Connect, the Execute methods or Clone. All operations start allowed and master starts
        /// true.
        /// </summary>
        public FennedorDataBase(string name)
        {
            this.name = name;
            databaseConfigMap = null;

            sqlCommandTimeoutSeconds = -1; //-1, use default 30s from C# settings
            
            databaseConnection = null;

            validate = false;
            master = true;

            insert = true;
            update = true;
            delete = true;
        }

        public string Name
        {
            get{ return name; }
        }

        /// <summary>
        /// Set from the config's Master value in Init, true when missing; nothing in this class
        /// acts on it.
        /// </summary>
        public bool Master
        {
            get{ return master; }
        }

        public bool Insert
        {
            get{ return insert; }
            set { insert = value; }
        }
        
        public bool Update
        {
            get{ return update; }
            set { update = value; }
        }
        
        public bool Delete
        {
            get{ return delete; }
            set { delete = value; }
        }

        /// <summary>
        /// Only stored and copied here; no method in this class reads it.
        /// </summary>
        public bool Validate
        {
            get{ return validate; }
            set { validate = value; }
        }


        //
        // equals
        //
        public override bool Equals(Object obj) 
        {
            // Two instances are equal when their config maps match by EqualsMapBean. Name, flags
            // and timeout are not compared, so two differently named instances over the same
            // settings are equal.
            if (this == obj) 
            {
                return true;
            }

            if (obj == null) 
            {
                return false;
            }

            if (!(obj is FennedorDataBase)) 
            {
                return false;
            }

            FennedorDataBase instance = (FennedorDataBase)obj;

            return databaseConfigMap.EqualsMapBean(instance.databaseConfigMap);
        }

        public FennedorMap DatabaseConfigMap
        {
            get{ return databaseConfigMap; }
        }


        public int SQLCommandTimeoutSeconds
        {
            get
            {
                return sqlCommandTimeoutSeconds;
            }
            // Pushes the value down to the current connection, so a change after Init affects its
            // next commands. Set before Init, the value stays only here until Init overwrites it.
            set
            {
                sqlCommandTimeoutSeconds = value;

                if (databaseConnection != null)
                {
                    databaseConnection.SQLCommandTimeoutSeconds = value;
                }
            }
        }

        //
        // Clone method
        //
        public FennedorDataBase Clone()
        {
            // The config map is shared, not copied, so changes to it show in both instances; the
            // flags, master and timeout are copied by value.
            FennedorDataBase cloneDataBase = new FennedorDataBase(name);
            
            cloneDataBase.databaseConfigMap = this.databaseConfigMap;
           
            cloneDataBase.insert = this.insert;
            cloneDataBase.update = this.update;
            cloneDataBase.delete = this.delete;

            cloneDataBase.validate = this.validate;
            cloneDataBase.master = this.master;
            cloneDataBase.sqlCommandTimeoutSeconds = this.sqlCommandTimeoutSeconds;
            
            // The clone gets a fresh, unconnected connection object with the same settings.
            cloneDataBase.databaseConnection = this.databaseConnection.Clone();
            
            return cloneDataBase;
        }

        /// <summary>
        /// Unlike Clone, this copies the config map and leaves master and the timeout at the
        /// constructor values, true and -1. Calling Init on the result with its DatabaseConfigMap
        /// sets them and creates a connection.
        /// </summary>
        public FennedorDataBase DeepCloneNoConnection()
        {
            FennedorDataBase cloneDataBase = new FennedorDataBase(name);

            cloneDataBase.databaseConfigMap = this.databaseConfigMap.Clone();

            cloneDataBase.insert = this.insert;
            cloneDataBase.update = this.update;
            cloneDataBase.delete = this.delete;

            cloneDataBase.validate = this.validate;

            cloneDataBase.databaseConnection = null;

            return cloneDataBase;
        }

        //
        // init
        //
        public void Init(FennedorMap databaseConfigMap)
        {
            // Any existing connection is disconnected and replaced, so work in a transaction open
            // on it is not committed.
            this.databaseConfigMap = databaseConfigMap;

            if (databaseConnection != null)
            {
                databaseConnection.Disconnect();
            }

            // Only a Driver of "MySQL", in any letter case, picks the MySQL class; an empty or any
            // other value gives the SQL Server one.
            if (StringUtil.EqualsIgnoreCase(databaseConfigMap.GetStringValueOrDefault("Driver", ""), "MySQL"))
            {
                databaseConnection = new FennedorMySQLDataBaseConnection();                
            }else
            {
                databaseConnection = new FennedorADODataBaseConnection();
            }
            
            databaseConnection.Init(this.databaseConfigMap);

            // Goes through the property so that the value also reaches the new connection; "45" in
            // the config gives 45 seconds there.
            SQLCommandTimeoutSeconds = databaseConfigMap.GetIntValueOrDefault("CommandTimeoutSeconds", 30);
            
            master = databaseConfigMap.GetBoolValueOrDefault("Master", true);
        }
        
        //
        // connect to database
        //
        public void Connect()
        {
            databaseConnection.Connect();   
        }

        //
        // disconnect from database
        //
        public void Disconnect()
        {
            databaseConnection.Disconnect();
        }

        //
        // check if database is connected
        //
        public bool IsConnected()
        {
            return databaseConnection.IsConnected();
        }
        
        //
        // get version
        //
        public object GetVersion()
        {
            return databaseConnection.GetVersion();
        }
        
        //
        // get schema
        //
        public FennedorDataBaseSchema GetSchema()
        {            
            return databaseConnection.GetSchema();
        }

        
        //
        // execute sql
        //
        public FennedorMap ExecuteSingle(string sql)
        {
            // A null statement returns null without logging or running anything.
            if (sql == null)
            {
                return null;
            }

            // The keyword check runs outside the try, so its exception is thrown as is rather than
            // wrapped a second time.
            if (isCRUD(sql))
            {
                throw new FennedorDataBaseException("CRUD is not allowed on ExceuteSingle method, database " + Name);
            }
            
            try
            {
                // Logged before running, so a statement that fails is still in the log.
                FennedorLogger.LogSQL(this, sql);

                return databaseConnection.ExecuteSingle(sql);
            }
            catch (Exception e)
            {
                throw new FennedorDataBaseException("Database " + Name + ", exception = " + e.ToString(), e);
            }
        }

        //
        // execute sql
        //
        public List<FennedorMap> Execute(string sql)
        {
            if (sql == null)
            {
                return null;
            }

            if (isCRUD(sql))
            {
                throw new FennedorDataBaseException("CRUD is not allowed on Exceute method, database " + Name);
            }
            
            try
            {
                FennedorLogger.LogSQL(this, sql);
                                
                return databaseConnection.Execute(sql);
            }
            catch (Exception e)
            {
                // The wrapped message carries the original exception's full text, including its
                // stack trace, and the original stays as InnerException.
                throw new FennedorDataBaseException("Database " + Name + ", exception = " + e.ToString(), e);
            }
        }

        //
        // execute sql, with the parameters bound to @p0, @p1, ...
        //
        public object ExecuteScalar(string sql, params object[] parameters)
        {
            if (sql == null)
            {
                return null;
            }

            // Since CRUD is refused here, parameters can be used only with read statements;
            // ExecuteNonQuery takes none.
            if (isCRUD(sql))
            {
                throw new FennedorDataBaseException("CRUD is not allowed on ExceuteScalar method, database " + Name);
            }
            
            try
            {
                FennedorLogger.LogSQL(this, sql);

                return databaseConnection.ExecuteScalar(sql, parameters);
            }
            catch (Exception e)
            {
                throw new FennedorDataBaseException("Database " + Name + ", exception = " + e.ToString(), e);
            }
        }

        //
        // execute sql
        //
        public int ExecuteNonQuery(string sql)
        {
            // A null statement returns 0, the same value as a statement that changed no rows.
            if (sql == null)
            {
                return 0;
            }
            
            if (!isCRUD(sql))
            {
                throw new FennedorDataBaseException("only CRUD is allowed on ExecuteNonQuery method, database " + Name);
            }
            
            // Because isCRUD already requires insert, update or delete, the select check below can
            // never match. The per-operation flags are then checked on the same trimmed prefix, with
            // each whitespace character read as a space.
            string sqlTrimmed = Regex.Replace(sql.Trim(), "\\s", " ");
            
            if (StringUtil.StartsWithIgnoreCase(sqlTrimmed, "select "))
            {
                throw new FennedorDataBaseException("Select is not allowed on ExecuteNonQuery method, database " + Name);
            }

            // With insert false, "INSERT into t ..." is refused before reaching the server, while
            // update and delete still run if their flags allow them.
            if (!insert && StringUtil.StartsWithIgnoreCase(sqlTrimmed, "insert "))
            {
                throw new FennedorDataBaseException("Insert is not allowed for database " + Name);
            }
            
            if (!update && StringUtil.StartsWithIgnoreCase(sqlTrimmed, "update "))
            {
                throw new FennedorDataBaseException("Update is not allowed for database " + Name);
            }
            
            if (!delete && StringUtil.StartsWithIgnoreCase(sqlTrimmed, "delete "))
            {
                throw new FennedorDataBaseException("Delete is not allowed for database " + Name);
            }
            
            try
            {
                FennedorLogger.LogSQL(this, sql);

                return databaseConnection.ExecuteNonQuery(sql);
            }
            catch (Exception e)
            {
                throw new FennedorDataBaseException("Database " + Name + ", exception = " + e.ToString(), e);
            }
        }

        //
        // execute sql
        //
        public int ExecuteSchema(string sql)
        {
            // "drop table t" or "truncate table t" fail this check, and the insert/update/delete
            // flags play no part here.
            if (sql == null)
            {
                return 0;
            }
            
            if (!isSchema(sql))
            {
                throw new FennedorDataBaseException("only Schema is allowed on ExecuteSchema method, database " + Name);
            }
            
            try
            {
                FennedorLogger.LogSQL(this, sql);

                return databaseConnection.ExecuteNonQuery(sql);
            }
            catch (Exception e)
            {
                throw new FennedorDataBaseException("Database " + Name + ", exception = " + e.ToString(), e);
            }
        }

        //
        // optimize table
        //
        public object OptimizeTable(string table)
        {
            // A null table returns 0 boxed as an object; this call is not logged and no keyword
            // check applies.
            if (table == null)
            {
                return 0;
            }
            
            try
            {
                return databaseConnection.OptimizeTable(table);
            }
            catch (Exception e)
            {
                throw new FennedorDataBaseException("Database " + Name + ", exception = " + e.ToString(), e);
            }
        }
        
        //
        // Begin a transaction.
        //
        // For RDBMS
        //
        public FennedorDataBase BeginTransaction()
        {
            // The transaction lives on a separate connected clone, and this instance's own
            // connection is untouched. Callers run their statements on the returned object and end
            // it there with CommitTransaction or RollbackTransaction, which also disconnect it. If
            // Connect throws, the exception goes up and no clone is returned.
            FennedorDataBase newDataBase = this.Clone();
            newDataBase.Connect();
            try
            {
                newDataBase.databaseConnection.BeginTransaction();
            }
            catch (Exception)
            {
                // The clone's own connection is closed again when no transaction starts on it.
                newDataBase.Disconnect();
                throw;
            }

            return newDataBase;
        }
           
        //
        // Commit a transaction.
        //
        // For RDBMS        
        //
        public void CommitTransaction()
        {
            // The disconnect ends the clone made by BeginTransaction. On an instance with no open
            // transaction, the commit is skipped but the disconnect still happens.
            databaseConnection.CommitTransaction();
                      
            this.Disconnect();
        }
                     
        //
        // Rollback a transaction.
        //
        // For RDBMS
        //            
        public void RollbackTransaction()
        {
            // Same pattern as CommitTransaction: roll back if a transaction is open, then
            // disconnect in every case.
            databaseConnection.RollbackTransaction();
                      
            this.Disconnect();
        }

        //
        // verify connection exists or not
        //
        public bool VerifyConnection()
        {
            //connection not existed
            if (databaseConnection == null)
            {
                // Before Init there is no connection object, so the answer is false.
                return false;
            }

            return databaseConnection.VerifyConnection();
        }

        //
        // MemoryMap
        //
        public FennedorMap MemoryMap
        {
            get
            {
                if (databaseConnection == null)
                {
                    // Without a connection the map holds only Connected=false.
                    FennedorMap map = new FennedorMap();
                    map.SetValue("Connected", false);

                    return map;
                }
                // The returned map's "Connected" tells whether the connection is open.
                FennedorMap fennedorMap = databaseConnection.MemoryMap;
                fennedorMap.SetValue("Connected", databaseConnection.IsConnected());

                return fennedorMap;
            }
        }

        /// <summary>
        /// Only the leading keyword counts: " update t set x=1" is CRUD after the trim, but "with c
        /// as (...) delete from c" or a merge statement is not. Read methods therefore accept such
        /// statements, and ExecuteNonQuery refuses them.
        /// </summary>
        private bool isCRUD(string sql)
        {
            if (sql == null)
            {
                return false;
            }
            
            // Any whitespace after the keyword counts as the space that ends it, so "insert\n"
            // counts as CRUD; "delete" alone does not and goes to the read methods instead.
            string sqlTrimmed = Regex.Replace(sql.Trim(), "\\s", " ");
            if (StringUtil.StartsWithIgnoreCase(sqlTrimmed, "insert ") ||
                StringUtil.StartsWithIgnoreCase(sqlTrimmed, "update ") ||
                StringUtil.StartsWithIgnoreCase(sqlTrimmed, "delete "))
            {
                return true;
            }

            return false;
        }
        
        /// <summary>
        /// Uses the same trimming and whitespace rule as isCRUD, so CREATE followed by a newline
        /// and TABLE matches, while drop and truncate do not.
        /// </summary>
        private bool isSchema(string sql)
        {
            if (sql == null)
            {
                return false;
            }
            
            string sqlTrimmed = Regex.Replace(sql.Trim(), "\\s", " ");
            if (StringUtil.StartsWithIgnoreCase(sqlTrimmed, "create ") ||
                StringUtil.StartsWithIgnoreCase(sqlTrimmed, "alter ") ||
                StringUtil.StartsWithIgnoreCase(sqlTrimmed, "grant ") ||
                StringUtil.StartsWithIgnoreCase(sqlTrimmed, "use "))
            {
                return true;
            }

            return false;
        }
    }
}
