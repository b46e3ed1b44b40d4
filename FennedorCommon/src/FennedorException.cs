using System;

namespace Fennedor.Common
{
	/// <summary>
	/// The base of the framework's own exceptions.
	/// </summary>
	[Serializable]
	public class FennedorException : Exception
	{
		public FennedorException() {}

		public FennedorException(string message) : base(message) {}

		public FennedorException(string message, Exception inner) : base(message, inner) {}
	}
}
