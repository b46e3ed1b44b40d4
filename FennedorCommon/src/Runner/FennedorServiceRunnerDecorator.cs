using System.Threading;

namespace Fennedor.Common.Runner
{
	/// <summary>
	/// Runs a runner as a service: on a background thread from RunAsync until StopService.
	/// It takes the wrapped runner's name and becomes the current runner.
	/// </summary>
	public class FennedorServiceRunnerDecorator : FennedorRunner
	{
		private readonly FennedorRunner runner;

		private Thread thread;

		public FennedorServiceRunnerDecorator(FennedorRunner runner) : base(runner.Name)
		{
			this.runner = runner;
		}

		/// <summary>
		/// Starts the wrapped runner's Run on a background thread and returns at once.
		/// </summary>
		public void RunAsync()
		{
			thread = new Thread(runner.Run);
			thread.IsBackground = true;
			thread.Start();
		}

		/// <summary>
		/// Stops the wrapped runner and waits for its thread to end.
		/// </summary>
		public void StopService()
		{
			runner.Stop();
			if (thread != null)
			{
				thread.Join();
			}
		}
	}
}
