/*
 * Supplies a read-only string Key and nothing else.
 */
using Fennedor.Common.Context;


namespace Fennedor.Authenticate
{
	public interface IAuthenticateKey
	{
		string Key { get; }

	}
}
