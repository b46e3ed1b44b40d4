using Fennedor.Common.Context;

namespace Fennedor.Authenticate
{
	/// <summary>
	/// Hands out a clone of the authenticator registered with Add.
	/// </summary>
	public class FennedorAuthenticateFactory : FennedorFactory
	{
		/// <summary>
		/// A clone of the first registered authenticator, or null when none is registered.
		/// </summary>
		public IAuthenticate CreateAuthenticate()
		{
			foreach (string key in GetFactoryKeys())
			{
				return (IAuthenticate)Create(key);
			}
			return null;
		}
	}
}
