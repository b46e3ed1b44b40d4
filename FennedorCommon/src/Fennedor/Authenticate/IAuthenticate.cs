/*
 * Cloneable check returning a bool for a command with its request and response.
 */
using Fennedor.Common.Command;
using Fennedor.Common.Context;

namespace Fennedor.Authenticate
{
	public interface IAuthenticate : Factoryable
	{
		bool Authenticate(ICommand command, object request, object response);

		new IAuthenticate Clone();
	}
}
