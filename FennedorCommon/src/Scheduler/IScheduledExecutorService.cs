/*
 * Executor service that schedules a task after a delay in a TimeUnit, returning a Timer.
 */
using Fennedor.Common.Context;
using System.Threading;

namespace Fennedor.Common.Scheduler
{
	public interface IScheduledExecutorService : IExecutorService
	{
		Timer Schedule(ITask task, int delay, TimeUnit timeUnit);
    }
}
