/*
 * Prototype contract: factories hand out Clone results instead of shared registered instances.
 */
namespace Fennedor.Common.Context
{
	public interface Factoryable
	{
		Factoryable Clone();
	}
}
