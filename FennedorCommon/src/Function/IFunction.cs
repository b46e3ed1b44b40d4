/*
 * Function executed against request and response FennedorMaps, cloneable as IFunction.
 */
using Fennedor.Common.Context;

namespace Fennedor.Common.Function
{
	public interface IFunction
    {
		void Execute(FennedorMap request, FennedorMap response);

		new IFunction Clone();
    }
}
