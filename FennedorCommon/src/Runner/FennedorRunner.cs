using System.Threading;
using Fennedor.Common.Context;

namespace Fennedor.Common.Runner
{
	/// <summary>
	/// A named program run: the last runner made is the current one. A program overrides Start and
	/// Stop to start and stop its parts.
	/// </summary>
	public class FennedorRunner
	{
		private static FennedorRunner currentRunner;

		private readonly string name;

		public FennedorRunner(string name)
		{
			this.name = name;
			currentRunner = this;
		}

		public static FennedorRunner GetCurrentRunner()
		{
			return currentRunner;
		}

		public string Name
		{
			get { return name; }
		}

		/// <summary>
		/// Starts the runner's parts.
		/// </summary>
		public virtual void Start()
		{
		}

		/// <summary>
		/// Kills the context, which ends Run, and stops the runner's parts.
		/// </summary>
		public virtual void Stop()
		{
			FennedorContext.CurrentContext.Killed = true;
		}

		/// <summary>
		/// Starts the parts and blocks until the context is killed.
		/// </summary>
		public virtual void Run()
		{
			Start();
			while (!FennedorContext.CurrentContext.Killed)
			{
				Thread.Sleep(100);
			}
		}
	}
}
