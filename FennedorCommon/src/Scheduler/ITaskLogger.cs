/*
 * Gives a task a settable LogHandler to log through.
 */
using Fennedor.Common.Context;
using Fennedor.Common.Logger;

namespace Fennedor.Common.Scheduler
{
	public interface ITaskLogger
	{
		LogHandler LogHandler { get; set; }
    }
}
