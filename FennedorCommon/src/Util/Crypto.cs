
namespace Fennedor.Common.Util
{
	/// <summary>
	/// Reads values that may or may not have been made by Crypt.Encrypt.
	/// </summary>
	public static class Crypto
	{
		/// <summary>
		/// The plain text of an encrypted value; any other value throws when throwOnError is set
		/// and comes back unchanged otherwise.
		/// </summary>
		public static string Decrypt(string value, bool throwOnError)
		{
			string plain = Fennedor.Common.Crypt.Crypt.Decrypt(value);
			if (plain != null)
			{
				return plain;
			}
			if (throwOnError)
			{
				throw new FennedorException("value is not encrypted");
			}
			return value;
		}
	}
}
