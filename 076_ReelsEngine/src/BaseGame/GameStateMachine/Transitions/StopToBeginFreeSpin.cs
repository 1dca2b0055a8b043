/*
 * Matches a response without bonus or scatter whose FreeSpins.IsBegin is set, the same test that
 * MakeRequestToStopBeginFreeSpin uses. Count is not read, and the previous response plays no part.
 */
using Evtero.Fsm;
using ReelsEngine.BaseGame.GameStateMachine.Events;
using ReelsEngine.BaseGame.GameStateMachine.Transitions.Infra;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ReelsEngine.BaseGame.GameStateMachine.Transitions
{
	public class StopToBeginFreeSpin<TResponse> : ResponseTransition<TResponse> where TResponse : SpinResponse
	{
		public StopToBeginFreeSpin(AbstractState targetState, ResponseHolder<TResponse> responseHolder) : base(targetState, responseHolder) {}

		protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
		{
			return	!re.Response.IsBonus 		&&
					!re.Response.IsScatter 		&&
					re.Response.FreeSpins.IsBegin;
		}
	}
}
