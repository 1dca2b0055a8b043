using System;
using Evtero.Actions.Interval;

namespace ReelsEngine.BaseGame.SlotBehavior.Actions
{
	/// <summary>
	/// Builds the action it plays only when it begins, from the state of that moment, and plays
	/// it to its end; a new action is built on every begin.
	/// </summary>
	public class LazyAction : AbstractIntervalAction
	{
		private readonly Func<AbstractIntervalAction> _factory;
		private AbstractIntervalAction _action;

		public LazyAction(Func<AbstractIntervalAction> factory)
		{
			_factory = factory;
		}

		public override void Begin()
		{
			base.Begin();
			_action = _factory() ?? new EmptyIntervalAction(0);
			_action.Begin();
		}

		public override void End()
		{
			if (_action != null && !_action.IsDone)
				_action.End();
			base.End();
		}

		protected override bool Update(float elapsedtime, float lastupdatetime)
		{
			return _action.IsDone || _action.Step(lastupdatetime);
		}
	}
}
