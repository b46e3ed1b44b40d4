namespace Fennedor.Common.Util
{
	/// <summary>
	/// Builds pieces of SQL text.
	/// </summary>
	public static class SQLBuilder
	{
		/// <summary>
		/// The SQL literal of a value: quoted with its quotes doubled, or NULL for null.
		/// </summary>
		public static string GetValue(string value)
		{
			if (value == null)
			{
				return "NULL";
			}
			return "'" + value.Replace("'", "''") + "'";
		}
	}
}
