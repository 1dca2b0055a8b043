/*
 * Matches a response with no bonus, no scatter and zero free spins when the previous response also
 * had zero, then resends the current response. Unlike MakeRequestToStopRegularSpin, it reads
 * PreviousResponse without ?., so a previous response must be set.
 */
using Evtero.Fsm;
using ReelsEngine.BaseGame.GameStateMachine.Events;
using ReelsEngine.BaseGame.GameStateMachine.Transitions.Infra;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ReelsEngine.BaseGame.GameStateMachine.Transitions
{
	public class StopToRegularSpin<TResponse> : RepostResponseTransition<TResponse> where TResponse : SpinResponse
	{
		public StopToRegularSpin(AbstractState targetState, ResponseHolder<TResponse> responseHolder) : base(targetState, responseHolder) {}

		protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
		{
			return 	!re.Response.IsBonus 		&&
					!re.Response.IsScatter 		&& 
					re.Response.FreeSpins.Count == 0 &&
					PreviousResponse.FreeSpins.Count == 0;
		}
	}
}
