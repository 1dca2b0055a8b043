/*
 * Matches a response with no bonus, no scatter and zero free spins when the previous response also
 * had zero. With no previous response, the lifted comparison null == 0 is false, so the first
 * request never matches.
 */
using Evtero.Fsm;
using ReelsEngine.BaseGame.GameStateMachine.Events;
using ReelsEngine.BaseGame.GameStateMachine.Transitions.Infra;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ReelsEngine.BaseGame.GameStateMachine.Transitions
{
	public class MakeRequestToStopRegularSpin<TResponse> : ResponseTransition<TResponse> where TResponse : SpinResponse
	{
		public MakeRequestToStopRegularSpin(AbstractState targetState, ResponseHolder<TResponse> responseHolder) : base(targetState, responseHolder) {}

		protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
		{
			return 	!re.Response.IsBonus 		&&
					!re.Response.IsScatter 		&&
					re.Response.FreeSpins.Count == 0 &&
					PreviousResponse?.FreeSpins.Count == 0;
		}
	}
}
