/*
 * Runnable whose Key is read-only here and which clones to a fresh ITask.
 */
using Fennedor.Common.Context;

namespace Fennedor.Common.Scheduler
{
	public interface ITask : IRunnable
	{
		new object Key { get; }

		ITask Clone();
    }
}
