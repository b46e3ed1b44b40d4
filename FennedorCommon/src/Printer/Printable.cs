/*
 * Cloneable sink that takes content as a string through Print.
 */
using Fennedor.Common.Context;

namespace Fennedor.Common.Printer
{
	public interface Printable : Factoryable
	{
		void Print(string content);
    }

}
