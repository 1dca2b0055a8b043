/*
 * Runs several steps as one. Starting it subscribes to every child, marks each pending, then
 * starts them all. Each child's completion removes it from the pending set and checks the wait
 * type. The base class lets Done fire only once per start.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MinigameEngine.Infrastructure.Executor.OnceExecute
{
	/// <summary>
	/// Starts its steps together; done when all of them are, when the first listed is, or when any
	/// one is, as the wait type says.
	/// </summary>
	public class GroupOnceExecute : BaseOnceExecute
	{
		private readonly List<IOnceExecute> _executes;
		private readonly GroupWaitType _waitType;
		private readonly HashSet<IOnceExecute> _pending = new HashSet<IOnceExecute>();

		public GroupOnceExecute(IEnumerable<IOnceExecute> executes, bool isInitial, GroupWaitType waitType) : base(isInitial)
		{
			_executes = executes.ToList();
			_waitType = waitType;
		}

		protected override void InternalStart()
		{
			_pending.Clear();
			foreach (var execute in _executes)
			{
				_pending.Add(execute);
				execute.Done += OnExecuteDone;
			}
			// An empty group is done at once, since no child would ever report.
			if (_executes.Count == 0)
			{
				RaiseDoneEvent();
				return;
			}
			foreach (var execute in _executes.ToList())
				execute.Start();
		}

		private void OnExecuteDone(object sender, EventArgs e)
		{
			var execute = (IOnceExecute)sender;
			execute.Done -= OnExecuteDone;
			_pending.Remove(execute);
			// With First and three children, the second finishing only shrinks _pending, while the
			// first finishing raises Done even though others still run.
			var done = _waitType == GroupWaitType.Any
				|| (_waitType == GroupWaitType.First && execute == _executes[0])
				|| _pending.Count == 0;
			if (done)
				RaiseDoneEvent();
		}

		public override void Dispose()
		{
			// Every child is unsubscribed and disposed, including those still running after Any or
			// First ended the group.
			foreach (var execute in _executes)
			{
				execute.Done -= OnExecuteDone;
				execute.Dispose();
			}
			_pending.Clear();
			base.Dispose();
		}
	}
}
