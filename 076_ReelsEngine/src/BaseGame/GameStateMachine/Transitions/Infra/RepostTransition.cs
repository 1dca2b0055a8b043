/*
 * A transition that, after its base finish logic runs, lets the subclass post a follow-up event
 * through RepostEvent.
 */
using Evtero.Fsm;

namespace ReelsEngine.BaseGame.GameStateMachine.Transitions.Infra
{
	public abstract class RepostTransition : AbstractTransition
	{
		protected RepostTransition(AbstractState targetState) : base(targetState) {}

		protected override void OnFinished()
		{
			base.OnFinished();
			RepostEvent();
		}
		protected abstract void RepostEvent();
	}
}
