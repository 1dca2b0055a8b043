/*
 * Matches a non-bonus response with free spins left; Count 0 makes it return false. After
 * finishing it posts a SpinEvent instead of resending the response, so the next state can start a
 * new spin.
 */
using Evtero.Events;
using Evtero.Fsm;
using ReelsEngine.BaseGame.GameStateMachine.Events;
using ReelsEngine.BaseGame.GameStateMachine.Transitions.Infra;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ReelsEngine.BaseGame.GameStateMachine.Transitions
{
	public class ScatterToFreeSpin<TResponse> : RepostResponseTransition<TResponse> where TResponse : SpinResponse
	{
		public ScatterToFreeSpin(AbstractState targetState, ResponseHolder<TResponse> responseHolder) : base(targetState, responseHolder) {}

		protected override void RepostEvent()
		{
			SourceState.Root.SendEvent(new SpinEvent());
		}

		protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
		{
			return !re.Response.IsBonus && re.Response.FreeSpins.Count > 0;
		}
	}
}
