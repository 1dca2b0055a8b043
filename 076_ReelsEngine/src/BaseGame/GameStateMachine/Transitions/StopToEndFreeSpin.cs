/*
 * Matches a response with no bonus, no scatter and zero free spins when the previous one had some,
 * for example previous Count 1 and current Count 0. PreviousResponse is read without a null check,
 * so it must be set.
 */
using Evtero.Fsm;
using ReelsEngine.BaseGame.GameStateMachine.Events;
using ReelsEngine.BaseGame.GameStateMachine.Transitions.Infra;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ReelsEngine.BaseGame.GameStateMachine.Transitions
{
	public class StopToEndFreeSpin<TResponse> : ResponseTransition<TResponse> where TResponse : SpinResponse
	{
		public StopToEndFreeSpin(AbstractState targetState, ResponseHolder<TResponse> responseHolder) : base(targetState, responseHolder) {}

		protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
		{
			return	!re.Response.IsBonus && 
					!re.Response.IsScatter 		&& 
					re.Response.FreeSpins.Count == 0 &&
					PreviousResponse.FreeSpins.Count > 0;
		}
	}
}
