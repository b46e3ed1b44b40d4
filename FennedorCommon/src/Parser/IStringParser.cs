/*
 * Parses a whole string and redeclares ToString on the contract.
 */
using System;

namespace Fennedor.Common.Parser
{
	public interface IStringParser
	{
		void Parse (String s);

		String ToString();
	}
}
