/*
 * Base for encoders that wrap another IEncoder. Encode forwards to the wrapped encoder unless a
 * subclass overrides it.
 */
using System.Security.Cryptography;
using System.Security;

namespace Fennedor.Common.Util
{
	public abstract class EncoderDecorator : IEncoder
	{
		protected IEncoder parentEncoder;

		public EncoderDecorator(IEncoder parentEncoder)
		{
			this.parentEncoder = parentEncoder;
		}		
		
		public virtual byte[] Encode()
		{
			return parentEncoder.Encode();
		}
	}
}
