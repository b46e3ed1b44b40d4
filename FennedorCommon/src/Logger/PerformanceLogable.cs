namespace Fennedor.Common.Logger
{
	/// <summary>
	/// Marks a command whose runs are written to the performance log.
	/// </summary>
	public interface PerformanceLogable
	{
	}
}
