using System;
using System.Threading;

namespace Evtero.Threading
{
	/// <summary>
	/// The loading thread. Start runs a background thread that calls ThreadStartedCallback (where
	/// the secondary GL context is made current), binds the worker environment to itself with the
	/// worker context as its synchronization context, and then runs the work posted there until
	/// Stop; Start returns once the environment is bound. Work still queued when it stops is handed
	/// on to the game thread environment, which shares the GL objects, so nothing that awaits the
	/// loading thread is lost.
	/// </summary>
	public sealed class BackgroundWorker : Disposable
	{
		private readonly IThreadEnvironment _gameThreadEnvironment;
		private readonly IThreadEnvironment _workerThreadEnvironment;
		private readonly AutoSetSynchronizationContext _context;
		private readonly object _lock = new object();
		private System.Threading.Thread _thread;
		private CancellationTokenSource _stop;

		public BackgroundWorker(IThreadEnvironment gameThreadEnvironment, IThreadEnvironment workerThreadEnvironment, AutoSetSynchronizationContext context)
		{
			_gameThreadEnvironment = gameThreadEnvironment;
			_workerThreadEnvironment = workerThreadEnvironment;
			_context = context;
		}

		/// <summary>
		/// Runs first on the worker thread, each time it starts.
		/// </summary>
		public Action ThreadStartedCallback { get; set; }

		/// <summary>
		/// Does nothing while the thread runs.
		/// </summary>
		public void Start()
		{
			lock (_lock)
			{
				if (_thread != null)
				{
					return;
				}
				var stop = new CancellationTokenSource();
				var started = new ManualResetEventSlim();
				_stop = stop;
				_thread = new System.Threading.Thread(() => Run(stop.Token, started))
				{
					IsBackground = true,
					Name = "Loading"
				};
				_thread.Start();
				started.Wait();
			}
		}

		private void Run(CancellationToken token, ManualResetEventSlim started)
		{
			try
			{
				SynchronizationContext.SetSynchronizationContext(_context);
				ThreadStartedCallback?.Invoke();
				_workerThreadEnvironment.AssignThread();
			}
			finally
			{
				started.Set();
			}
			_context.Run(token);
		}

		/// <summary>
		/// Waits for the thread to end (unless called on it), then hands the queued work on to the
		/// game thread. Does nothing when not started.
		/// </summary>
		public void Stop()
		{
			System.Threading.Thread thread;
			CancellationTokenSource stop;
			lock (_lock)
			{
				thread = _thread;
				stop = _stop;
				if (thread == null)
				{
					return;
				}
				_thread = null;
				_stop = null;
			}
			stop.Cancel();
			if (thread.ManagedThreadId != Environment.CurrentManagedThreadId)
			{
				thread.Join();
				stop.Dispose();
			}
			_context.HandOn(_gameThreadEnvironment);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				Stop();
			}
		}
	}
}
