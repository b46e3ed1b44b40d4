/*
 * Gives a task a settable FennedorMap exposed as TaskMap.
 */
using Fennedor.Common.Context;

namespace Fennedor.Common.Scheduler
{
	public interface ITaskMap
	{
		FennedorMap TaskMap { get; set; }
    }
}
