/*
 * Matches the response that ends a free-spin series: no bonus, a previous response with Count
 * above 0 and a current Count of 0. A null previous response fails the explicit check before
 * anything is dereferenced.
 */
using Evtero.Fsm;
using ReelsEngine.BaseGame.GameStateMachine.Events;
using ReelsEngine.BaseGame.GameStateMachine.Transitions.Infra;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ReelsEngine.BaseGame.GameStateMachine.Transitions
{
	public class ScatterToEndFreespin<TResponse> : ResponseTransition<TResponse> where TResponse : SpinResponse
	{
		public ScatterToEndFreespin(AbstractState targetState, ResponseHolder<TResponse> responseHolder) : base(targetState, responseHolder) {}

		protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
		{
			return	!re.Response.IsBonus						&&
					PreviousResponse != null					&&
					PreviousResponse.FreeSpins.Count > 0		&&
					re.Response.FreeSpins.Count == 0;
		}
	}
}
