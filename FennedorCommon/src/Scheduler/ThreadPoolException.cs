using System;

namespace Fennedor.Common.Scheduler
{
	/// <summary>
	/// Thrown when the thread pool has no free thread left.
	/// </summary>
	[Serializable]
	public class ThreadPoolException : FennedorException
	{
		public ThreadPoolException(string message) : base(message) {}
	}
}
