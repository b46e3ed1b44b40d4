/*
 * Chooses between the two SQL authentication modes, WINDOWS and SQL.
 */
namespace Fennedor.Common.Context
{
	public enum SQL_AUTH_MODE
	{
		WINDOWS,
		SQL
	}
}
