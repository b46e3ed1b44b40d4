/*
 * Declares the abstract operations each database backend provides: setup from a configuration map,
 * connecting and checking the connection, reading version and schema, running SQL that yields one
 * row map, a list of row maps, a scalar or an affected count, optimizing a table and controlling
 * transactions explicitly.
 */
using System.Collections.Generic;
using System.Data.Common;

using Fennedor.Common.Context;
using Fennedor.Common.Logger;

namespace Fennedor.Common.Context
{
    // FennedorDataBase delegates all functions to connection object( currently FennedorSQLite, FennedorMySQL, FennedorSQLServer )
    public abstract class FennedorDataBaseConnection
    {
        public abstract FennedorDataBaseConnection Clone();
        public abstract void Init(FennedorMap databaseConfigMap);
        public abstract void Connect();
        public abstract void Disconnect();
        public abstract bool IsConnected();
        public abstract DbConnection GetConnection();

        public abstract object GetVersion();
        public abstract FennedorDataBaseSchema GetSchema();
        public abstract FennedorMap ExecuteSingle(string sql);
        public abstract List<FennedorMap> Execute(string sql);
        /// <summary>
        /// Only ExecuteScalar accepts separate parameter values; the other execution methods take
        /// complete SQL text.
        /// </summary>
        public abstract object ExecuteScalar(string sql, params object[] parameters);
        public abstract int ExecuteNonQuery(string sql);

        public abstract object OptimizeTable(string table);
        public abstract void BeginTransaction();
        public abstract void CommitTransaction();
        public abstract void RollbackTransaction();
        public abstract bool VerifyConnection();

        public abstract int SQLCommandTimeoutSeconds { get; set; }
        public abstract FennedorMap MemoryMap { get; }
    }
}
