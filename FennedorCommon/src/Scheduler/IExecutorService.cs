/*
 * Executor that also accepts submitted tasks and can be shut down.
 */
using Fennedor.Common.Context;

namespace Fennedor.Common.Scheduler
{
	public interface IExecutorService : IExecutor
    {
		void Shutdown();

		void Submit(ITask task);
    }
}
