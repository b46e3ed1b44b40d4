/*
 * Lifecycle states of a runnable; UNDEFINED is the zero default.
 */
namespace Fennedor.Common.Scheduler
{
	public enum RunnableStatus
	{
		UNDEFINED,
		INIT,
		RUNNING,
		STOPPED,
		IDLE
	}
}
