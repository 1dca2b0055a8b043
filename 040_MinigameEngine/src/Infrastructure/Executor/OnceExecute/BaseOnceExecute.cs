using System;

namespace MinigameEngine.Infrastructure.Executor.OnceExecute
{
	/// <summary>
	/// Base of the single steps of an execution. Done is raised once, when the step has ended;
	/// the execution waits only for the steps that are initial.
	/// </summary>
	public abstract class BaseOnceExecute : IOnceExecute
	{
		private bool _done;

		protected BaseOnceExecute(bool isInitial)
		{
			IsInitial = isInitial;
		}

		public event EventHandler Done;

		public bool IsInitial { get; private set; }

		public string SharedArea { get; set; }

		public void Start()
		{
			_done = false;
			InternalStart();
		}

		protected abstract void InternalStart();

		protected void RaiseDoneEvent()
		{
			if (_done)
				return;
			_done = true;
			Done?.Invoke(this, EventArgs.Empty);
		}

		public virtual void Dispose()
		{
			Done = null;
		}
	}
}
