/*
 * Runs SQL Server stored procedures described by a procedure name and a map of named arguments.
 * Both execute methods build the same T-SQL batch through GetSQLQuery, log it at debug level and
 * to the database's SQL log, bracket the call with the thread's current performance point when one
 * exists, and hand the batch to the FennedorDataBase given at construction. ExecuteSingleSP
 * returns one map and ExecuteSP a list of maps.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Fennedor.Common.Context;
using Fennedor.Common.Logger;

namespace Fennedor.Common.Context
{
    public class FennedorDbDAO
    {
        private FennedorDataBase fennedorDatabase;
        public FennedorDbDAO(FennedorDataBase fennedorDatabase)
        {
            this.fennedorDatabase = fennedorDatabase;
        }
        public virtual FennedorMap ExecuteSingleSP(String spMethod, FennedorMap request)
        {
            StringBuilder sqlQuery = GetSQLQuery(spMethod, request);
            string sql = sqlQuery.ToString();
            PerformancePoint pp = PerformancePoint.GetCurrentPerformancePoint();
            if (pp != null)
            {
                pp.Begin("FennedorDbDAO.ExecuteSingleSP.sqlQuery."+sql);
            }
            FennedorLogger.LogDebug(() => "FennedorDbDAO::ExecuteSP, sqlQuery = {0}", () => new String[] { sqlQuery.ToString() });
            FennedorLogger.LogSQL(fennedorDatabase, sql);
            FennedorMap map = fennedorDatabase.ExecuteSingle(sql);
            if (pp != null)
            {
                pp.End("FennedorDbDAO.ExecuteSingleSP.sqlQuery." + sqlQuery.ToString());
            }
            return map;
        }

        public virtual List<FennedorMap> ExecuteSP(string spMethod, FennedorMap request)
        {
            StringBuilder sqlQuery = GetSQLQuery(spMethod, request);
            string sql = sqlQuery.ToString();
            PerformancePoint pp = PerformancePoint.GetCurrentPerformancePoint();
            if (pp != null)
            {
                pp.Begin("FennedorDbDAO.ExecuteSP.sqlQuery." + sql);
            }
            FennedorLogger.LogDebug(() => "FennedorDbDAO::ExecuteSP, sqlQuery = {0}", () => new String[] { sqlQuery.ToString() });
            FennedorLogger.LogSQL(fennedorDatabase, sql);
            List<FennedorMap> resultList = fennedorDatabase.Execute(sql);
            if (pp != null)
            {
                pp.End("FennedorDbDAO.ExecuteSP.sqlQuery." + sql);
            }
            return resultList;
        }

        public virtual bool IsBlob()
        {
            return false;
        }

        private string ReplaceSQLQuote(String sql)
        {
            // Order matters: doubled quotes first become one double quote, then any remaining
            // single quote becomes a backtick, so it''s gives it"s and O'Neil gives O`Neil; in the
            // reverse order '' would turn into two backticks.
            sql = sql.Replace("''", "\"");
            sql = sql.Replace("'", "`");
            return sql;
        }

        private StringBuilder GetSQLQuery(string spMethod, FennedorMap request)
        {
            if (spMethod != null)
            {
                // Doubling ] keeps the name inside the bracketed identifier, so a]b becomes
                // [a]]b].
                spMethod = spMethod.Replace("]", "]]");
            }
            // Example: procedure GetUser with id=5, name=O'Neil and note=null gives SET DATEFORMAT
            // ymd; DECLARE @returnValue int EXEC @returnValue = [dbo].[GetUser] @id='5',
            // @name='O`Neil', @note=NULL SELECT @returnValue. Parameters follow the request's key
            // order, DATEFORMAT ymd makes date strings read as year-month-day, and the final
            // SELECT returns the procedure's return code as a row.
            StringBuilder sqlQuery = new StringBuilder("SET DATEFORMAT ymd; DECLARE @returnValue int EXEC @returnValue = [dbo].[" + spMethod + "] ");
            String[] keyArray = request.GetKeyArray();
            for (int i = 0; i < keyArray.Length; i++)
            {
                if (i > 0)
                {
                    sqlQuery.Append(", ");
                }
                object value = request.GetValue(keyArray[i]);
                if (value is BlobValue)
                {
                    // Blob values are inserted as they are, without quotes or quote replacement.
                    sqlQuery.Append("@" + keyArray[i] + "=" + ((BlobValue)value).Value);
                }
                else if (value == null)
                {
                    sqlQuery.Append("@" + keyArray[i] + "=NULL");
                }
                else
                {
                    string replacedSQLQuote = ReplaceSQLQuote(value.ToString());
                    sqlQuery.Append("@" + keyArray[i] + "='" + replacedSQLQuote + "'");
                }
            }
            sqlQuery.Append(" SELECT @returnValue");
            return sqlQuery;
        }
    }
}
