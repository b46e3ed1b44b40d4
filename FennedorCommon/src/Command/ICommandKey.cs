/*
 * Provides a read-only string Key and nothing else.
 */
using Fennedor.Common.Context;

namespace Fennedor.Common.Command {
	public interface ICommandKey
	{
		string Key { get; }
	}
}
