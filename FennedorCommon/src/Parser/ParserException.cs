using System;

namespace Fennedor.Common.Parser
{
	/// <summary>
	/// Thrown by the parsers on input they cannot read.
	/// </summary>
	[Serializable]
	public class ParserException : FennedorException
	{
		public ParserException(string message) : base(message) {}
	}
}
