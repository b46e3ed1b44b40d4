/*
 * Runs SQL Server statements for the FennedorDataBase wrapper. Init builds a connection string
 * from a config map or takes one given there, and Connect opens a single SqlConnection. Each
 * Execute method then builds a SqlCommand on that connection and the current transaction, and
 * applies the timeout only when it is zero or more. Rows come back as FennedorMap objects keyed by
 * column name, with database nulls turned into null. The transaction field is set by
 * BeginTransaction and cleared by Commit, Rollback, Connect and Disconnect, so Connect must come
 * before any command or transaction.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using Fennedor.Common.Util;

namespace Fennedor.Common.Context
{
    /// <summary>
    /// SQL Server implementation of FennedorDataBaseConnection. One instance holds at most one open
    /// SqlConnection and at most one SqlTransaction, and every command runs on both.
    /// </summary>
    public class FennedorADODataBaseConnection: FennedorDataBaseConnection
    {
        //
        // the connection string
        //
        private string connectionString;

        //
        // SQL Command Timeout (seconds)
        //
        private int sqlCommandTimeoutSeconds;
        
        //
        // the connection instance
        //
        private SqlConnection connection;
        /// <summary>
        /// Set only by BeginTransaction and passed to every new SqlCommand, so while it is non-null
        /// each command runs inside it; null means commands run without a transaction.
        /// </summary>
        private SqlTransaction transaction;

        /// <summary>
        /// Leaves the object without a connection string or connection, so Init must supply the
        /// string and Connect must open it before any command can run.
        /// </summary>
        public FennedorADODataBaseConnection()
        {
            connectionString = null;

            sqlCommandTimeoutSeconds = -1; //-1, use default 30s from C# settings
            
            connection = null;

            transaction = null;
        }

        //
        // Clone method
        //
        public override FennedorDataBaseConnection Clone()
        {
            // The copy takes only the settings. Its connection and transaction stay null, so it
            // must be connected on its own before use, and work on it never touches this
            // instance's transaction.
            FennedorADODataBaseConnection cloneConnection = new FennedorADODataBaseConnection();
            cloneConnection.SQLCommandTimeoutSeconds = sqlCommandTimeoutSeconds;                                    
            
            cloneConnection.connectionString = connectionString;          
            
            return cloneConnection;          
        }
        
        /// <summary>
        /// Reads Host, Port, UseDatabase, User, Password and ConnectionString from the map. A
        /// ConnectionString that is not empty or whitespace wins, and the other keys are then
        /// ignored. Otherwise the string is built: Host "db1", Port "1433" and UseDatabase "Sales"
        /// give "Data Source=db1,1433;Initial Catalog=Sales;" followed by the user and password
        /// parts, and with an empty Port the ",1433" part is left out.
        /// </summary>
        public override void Init(FennedorMap databaseConfigMap)
        {
            string databaseHost = (string)databaseConfigMap["Host"];
            string databasePort = (string)databaseConfigMap["Port"];
            string databaseUseDatabase = (string)databaseConfigMap["UseDatabase"];
            string databaseUser = (string)databaseConfigMap["User"];
            string databasePassword = (string)databaseConfigMap["Password"];
            string databaseConnectionString = (string)databaseConfigMap["ConnectionString"];

            if (StringUtil.IsTrimmedEmptyOrNull(databaseConnectionString))
            {
                databaseConnectionString = "Data Source=" + databaseHost;
                if (!StringUtil.IsTrimmedEmptyOrNull(databasePort))
                {
                    databaseConnectionString += "," + databasePort;
                }

                databaseConnectionString += ";";
                databaseConnectionString += "Initial Catalog=" + databaseUseDatabase + ";";
                databaseConnectionString += "User id=" + databaseUser + ";";
                // The Password value from the map is passed through Crypto.Decrypt with false
                // before it is put into the string.
                databaseConnectionString += "Password=" + Crypto.Decrypt(databasePassword, false) + ";";
            }
            
            // Added in both cases, after an extra semicolon, so a built string ends in
            // ";;MultipleActiveResultSets=true;". The flag lets SQL Server keep several active
            // result sets on the one connection this instance uses.
            databaseConnectionString += ";MultipleActiveResultSets=true;";      
            
            // Init resets the timeout to the default. FennedorDataBase sets the configured value after
            // calling Init, so that order must be kept.
            sqlCommandTimeoutSeconds = -1;            
            connectionString =  databaseConnectionString;
        }        

        /// <summary>
        /// A new SqlConnection is created on every call, so calling Connect twice drops the first
        /// connection. If Open throws, the new, unopened object stays in the field and IsConnected
        /// reports false.
        /// </summary>
        public override void Connect()
        {
            // Reconnecting disposes the old connection first, so an open transaction on it is lost
            // and the transaction field is cleared with it.
            if(connection!=null)
            {
                connection.Dispose();
            }
            transaction = null;
                        
            connection = new SqlConnection(connectionString);

            connection.Open();
        }

        /// <summary>
        /// Closes and then disposes the connection; when nothing is connected, only the fields are
        /// cleared. An open transaction is not committed first.
        /// </summary>
        public override void Disconnect()
        {
            if(connection!=null)
            {
                connection.Close();
                connection.Dispose();
            }
            
            connection = null;
            transaction = null;
        }

        /// <summary>
        /// True only for the Open state. Closed, Broken or Connecting all give false, as does a
        /// null connection before Connect or after Disconnect.
        /// </summary>
        public override bool IsConnected()
        {
            if(connection==null)
            {
                return false;
            }

            return (connection.State==ConnectionState.Open);
        }

        /// <summary>
        /// Hands out the live SqlConnection, or null when not connected. Commands that callers
        /// create on it directly are not given this instance's transaction or timeout.
        /// </summary>
        public override System.Data.Common.DbConnection GetConnection()
        {
            return connection;
        }

        public override int SQLCommandTimeoutSeconds
        {
            get{
                return sqlCommandTimeoutSeconds;
            }
            set{
                sqlCommandTimeoutSeconds = value;
            }
        }

        //
        // MemoryMap
        //
        public override FennedorMap MemoryMap
        {
            // A new, empty map is returned on each call, so FennedorDataBase can add its own
            // "Connected" entry without any change reaching this object.
            get{
                FennedorMap fennedorMap = new FennedorMap();
                // do nothing here
                
                return fennedorMap;
            }
        }

        //
        // get version
        //
        public override object GetVersion()
        {
            // Goes through ExecuteScalar, so it runs on the open connection and current
            // transaction and returns the server's version text as an object.
            return this.ExecuteScalar("Select @@version");
        }

        //
        // get schema
        //
        public override FennedorDataBaseSchema GetSchema()
        {            
            // The schema is given this connection itself, not a copy, in its Init call.
            FennedorDataBaseSchema fennedorDataBaseSchema = new FennedorDataBaseSchema();
            fennedorDataBaseSchema.Init(this);
            
            return fennedorDataBaseSchema;
        }
        
        /// <summary>
        /// Reads only the first row: for a query giving three rows, the map holds the first row's
        /// columns and the other rows are dropped when the reader is disposed. With no rows an
        /// empty map is returned, not null.
        /// </summary>
        public override FennedorMap ExecuteSingle(string sql)
        {
            FennedorMap fennedorMap = new FennedorMap();
                        
            try
            {
                using (SqlCommand cmd = new SqlCommand(sql, connection, transaction))
                {
                    if (sqlCommandTimeoutSeconds >= 0)
                    {
                        cmd.CommandTimeout = sqlCommandTimeoutSeconds;
                    }

                    using (SqlDataReader dr = cmd.ExecuteReader())
                    {
                        if (dr.HasRows)
                        { 
                            dr.Read();
                                                        
                            for (int i = 0; i < dr.FieldCount; i++)
                            {
                                string fieldName = dr.GetName(i);
                                object fieldValue = null;
                                
                                // DBNull.Value is stored as a plain null, so callers test values
                                // against null rather than DBNull.
                                if (!dr.IsDBNull(i))
                                {
                                	fieldValue = dr.GetValue(i);
                                }
                                else
                                {
                                    fieldValue = null;
                                }
                                
                                fennedorMap.SetValue(fieldName, fieldValue);
                            }
                            
                        }
                    }
                }
                
                return fennedorMap;
                
            }catch(Exception ex)
            {
                fennedorMap.Clear();           
                
                throw ex;
            }      
        }
        
        /// <summary>
        /// Returns one map per row, in reader order, and an empty list when no rows come back. The
        /// column names are read once and reused for every row, so all maps share the same keys.
        /// </summary>
        public override List<FennedorMap> Execute(string sql)
        {
            List<FennedorMap> fennedorMapList = new List<FennedorMap>();
            
            try
            {
               using (SqlCommand cmd = new SqlCommand(sql, connection, transaction))
                {                    
                    if (sqlCommandTimeoutSeconds >= 0)
                    {
                        cmd.CommandTimeout = sqlCommandTimeoutSeconds;
                    }

                    using (SqlDataReader dr = cmd.ExecuteReader())
                    {
                        if (dr.HasRows)
                        { 
                            List<string> fieldNameList = new List<string>();
                            for (int i = 0; i < dr.FieldCount; i++)
                            {
                                fieldNameList.Add(dr.GetName(i));
                            }
                            
                            string[] fieldNameArr = fieldNameList.ToArray();
                            
                            while(dr.Read())
                            {                              
                                FennedorMap fennedorMap = new FennedorMap();
                                
                                for (int i = 0; i < fieldNameArr.Length; i++)
                                {
                                    string fieldName = fieldNameArr[i];

                                    if (dr.IsDBNull(i))
                                    {
                                        fennedorMap.SetValue(fieldName, null);
                                    }
                                    else
                                    {                                        
                                        object fieldValue = dr.GetValue(i);                                         
                                        fennedorMap.SetValue(fieldName, fieldValue);
                                    }                                    
                                }
                                
                                fennedorMapList.Add(fennedorMap);
                            }
                        }
                    }
                }
                
                
                return fennedorMapList;
                
            }catch(Exception ex)
            {
                fennedorMapList.Clear();           
                
                throw ex;
            }            
        }

        public override object ExecuteScalar(string sql, params object[] parameters)
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand(sql, connection, transaction))
                {
                    if (sqlCommandTimeoutSeconds >= 0)
                    {
                        cmd.CommandTimeout = sqlCommandTimeoutSeconds;
                    }

                    for (int i = 0; i < parameters.Length; i++)
                    {
                        cmd.Parameters.AddWithValue("@p" + i, parameters[i]);
                    }

                    return cmd.ExecuteScalar();
                }
            }
            catch(Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Returns the row count reported by SqlCommand for insert, update and delete; other
        /// statements, such as CREATE TABLE, report -1.
        /// </summary>
        public override int ExecuteNonQuery(string sql)
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand(sql, connection, transaction))
                {
                    if (sqlCommandTimeoutSeconds >= 0)
                    {
                        cmd.CommandTimeout = sqlCommandTimeoutSeconds;
                    }

                    return cmd.ExecuteNonQuery();
                }
            }
            catch(Exception e)
            {
                throw e;
            }
        }

        //
        // optimize table
        //
        public override object OptimizeTable(string table)
        {
            // The table name is joined straight into the statement, so it must already be a valid
            // SQL Server table name. The result is whatever ExecuteScalar gives for a statement
            // with no result set.
            return ExecuteScalar("alter index all on " + table + " rebuild"); 
        }
        
        /// <summary>
        /// Does nothing when not connected or when a transaction is already open, so a second call
        /// keeps the first transaction rather than nesting a new one.
        /// </summary>
        public override void BeginTransaction()
        {
            if( connection!=null && transaction==null)
            {
                transaction = connection.BeginTransaction();
            }
        }
           
        /// <summary>
        /// Clearing the field after Commit lets a later BeginTransaction start a new transaction.
        /// With no transaction open, the call does nothing.
        /// </summary>
        public override void CommitTransaction()
        {
            if(transaction!=null)
            {
                transaction.Commit();
                transaction = null;
            }
        }
                     
        /// <summary>
        /// Like CommitTransaction, it does nothing when no transaction is open. The field is
        /// cleared only after Rollback returns.
        /// </summary>
        public override void RollbackTransaction()
        {
            if(transaction!=null)
            {
                transaction.Rollback();
                transaction = null;
            }
        }

        /// <summary>
        /// Two checks must both pass. First, a throwaway SqlConnection built from the same string
        /// must open; then SELECT 1 must run through this instance's own connection. So the result
        /// is false when the server is reachable but Connect has not been called, and true only
        /// when this instance is connected and the server answers.
        /// </summary>
        public override bool VerifyConnection()
        {
            SqlConnection sqlConnection = new SqlConnection(connectionString);
            try
            {
                sqlConnection.Open();                
                sqlConnection.Close();
                sqlConnection.Dispose();
            
            }
            catch( Exception )
            {
                sqlConnection.Close();
                sqlConnection.Dispose();                
                return false;
            }
            
            try
            {
                string verifySql = "SELECT 1";
                this.ExecuteScalar(verifySql);
                
            }catch( Exception )
            {
                return false;
            }
            
            return true;
        }
    }
}
