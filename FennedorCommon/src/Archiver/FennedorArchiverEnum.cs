/*
 * Archive periods; the factory's constructor registers a prototype only for DAILY.
 */
namespace Fennedor.Common.Archiver
{
	public enum FennedorArchiverEnum
	{
		DAILY,
		WEEKLY,
		MONTHLY
	}
}
