using Fennedor.Common.Context;

namespace Fennedor.Common.Validator
{
	/// <summary>
	/// The factory of the server's validators.
	/// </summary>
	public class FennedorValidatorFactory : FennedorFactory
	{
	}
}
