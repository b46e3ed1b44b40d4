using System;

namespace Fennedor.Common.Server
{
	[Serializable]
	public class FennedorHttpServerException : FennedorException
	{
		public FennedorHttpServerException() {}
		public FennedorHttpServerException(string message) : base(message) {}

		public FennedorHttpServerException(string message, Exception inner) : base(message, inner) {}
	}
	
	/// <summary>
	/// Derives from FennedorException rather than FennedorHttpServerException, so a catch of
	/// FennedorHttpServerException never catches this type.
	/// </summary>
	[Serializable]
	public class FennedorHttpServerActiveException : FennedorException
	{
		public FennedorHttpServerActiveException() {}
		public FennedorHttpServerActiveException(string message) : base(message) {}

		public FennedorHttpServerActiveException(string message, Exception inner) : base(message, inner) {}
	}
}
