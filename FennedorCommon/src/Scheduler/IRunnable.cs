/*
 * Runnable unit with a settable status and key, started by Run.
 */
using Fennedor.Common.Context;

namespace Fennedor.Common.Scheduler
{
	public interface IRunnable
    {
		RunnableStatus Status { get; set; }

		object Key { get; set; }

		void Run();
    }
}
