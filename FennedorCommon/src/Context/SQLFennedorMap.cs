using System;

namespace Fennedor.Common.Context
{
	/// <summary>
	/// A map that belongs to one database table.
	/// </summary>
	public class SQLFennedorMap : FennedorMap
	{
		private string table;

		public SQLFennedorMap(string table)
		{
			this.table = table;
		}

		/// <summary>
		/// Whether a row of the table has the given values in the given columns; the values are
		/// passed as parameters.
		/// </summary>
		public bool Exists(FennedorDataBase database, string[] columns, object[] values)
		{
			string sql = "SELECT COUNT(*) FROM " + table + " WHERE ";
			for (int i = 0; i < columns.Length; i++)
			{
				if (i > 0)
				{
					sql += " AND ";
				}
				sql += columns[i] + " = @p" + i;
			}
			return Convert.ToInt64(database.ExecuteScalar(sql, values)) > 0;
		}
	}
}
