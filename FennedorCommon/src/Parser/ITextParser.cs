/*
 * Parses input read from a TextReader rather than a string.
 */
using System.IO;

namespace Fennedor.Common.Parser
{
	public interface ITextParser
	{
		void Parse (TextReader reader);
	}
}
