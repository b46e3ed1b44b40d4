/*
 * Builds a nested map of every table returned by the connection's "Tables" schema and its columns.
 * Init runs DESCRIBE on each table and stores each column's Field and Type under the table name,
 * then stores the whole map under "Tables". TablesMap reads back what Init stored, so Init must be
 * called first.
 */
using System.Collections.Generic;
using System.Data;

namespace Fennedor.Common.Context
{
	// to support linking queries to table field type
	// provide means of discovering table structure and types
	public class FennedorDataBaseSchema
	{
		private FennedorMap fennedorMap;
		
		public FennedorDataBaseSchema()
		{
			this.fennedorMap = new FennedorMap();
		}
		
		public void Init(FennedorDataBaseConnection databaseConnection)
		{
			DataTable tables = databaseConnection.GetConnection().GetSchema("Tables");
			FennedorMap tablesMap = new FennedorMap();
			
			foreach(DataRow row in tables.Rows)
			{
				FennedorMap tableMap = new FennedorMap();
				
				// Column index 2 of each schema row is used as the table name.
				string tableName = row[2].ToString();
				
				// Backticks are doubled so the name stays one quoted identifier, e.g. a`b becomes
				// `a``b`.
				string sql = "DESCRIBE `" + tableName.Replace("`", "``") + "`";
				List<FennedorMap> fieldsMapList = databaseConnection.Execute(sql);
				
				foreach(FennedorMap fieldMap in fieldsMapList)
				{
					FennedorMap memberMap = new FennedorMap();
					
					string fieldName = fieldMap.GetStringValueOrDefault("Field", "");
					string fieldType = fieldMap.GetStringValueOrDefault("Type", "");
					
					memberMap.SetValue("Name", fieldName);
					memberMap.SetValue("Type", fieldType);
					
					// Columns are keyed by name, so a row with no Field is stored under the empty
					// string.
					tableMap.SetValue(fieldName, memberMap);
				}
				
				tablesMap.SetValue(row[2].ToString(), tableMap);
			}	
			
			this.fennedorMap.SetValue("Tables", tablesMap);
		}
		
		public FennedorMap TablesMap
		{
			get
			{
				return (FennedorMap) this.fennedorMap.GetValue("Tables");
			}
		}
			
	}
}
