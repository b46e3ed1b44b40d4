/*
 * Runs a given ITask; how and when is left to implementations.
 */
using Fennedor.Common.Context;

namespace Fennedor.Common.Scheduler
{
	public interface IExecutor
    {
        void Execute(ITask task);
    }
}
