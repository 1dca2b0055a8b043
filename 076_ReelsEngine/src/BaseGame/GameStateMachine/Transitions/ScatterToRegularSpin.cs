/*
 * Matches a non-bonus response with zero free spins and ProceedEvaluation false. Through the
 * inherited repost it then resends the current response as a ResponseEvent, for the new state to
 * route on.
 */
using Evtero.Fsm;
using ReelsEngine.BaseGame.GameStateMachine.Events;
using ReelsEngine.BaseGame.GameStateMachine.Transitions.Infra;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ReelsEngine.BaseGame.GameStateMachine.Transitions
{
	public class ScatterToRegularSpin<TResponse> : RepostResponseTransition<TResponse> where TResponse : SpinResponse
	{
		public ScatterToRegularSpin(AbstractState targetState, ResponseHolder<TResponse> responseHolder) : base(targetState, responseHolder) {}

		protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
		{
			var r = re.Response;
			return	!r.IsBonus			&&
					r.FreeSpins.Count == 0 &&
					!r.ProceedEvaluation;
		}
	}
}
