/*
 * Matches a response without bonus or scatter whose FreeSpins.IsBegin is set. FreeSpins.Count is
 * not checked, so among non-bonus, non-scatter responses IsBegin alone decides.
 */
using Evtero.Fsm;
using ReelsEngine.BaseGame.GameStateMachine.Events;
using ReelsEngine.BaseGame.GameStateMachine.Transitions.Infra;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ReelsEngine.BaseGame.GameStateMachine.Transitions
{
	public class MakeRequestToStopBeginFreeSpin<TResponse> : ResponseTransition<TResponse> where TResponse : SpinResponse
	{
		public MakeRequestToStopBeginFreeSpin(AbstractState targetState, ResponseHolder<TResponse> responseHolder) : base(targetState, responseHolder) {}

		protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
		{
			return	!re.Response.IsBonus 			&&
					!re.Response.IsScatter			&&
					re.Response.FreeSpins.IsBegin;
		}
	}
}
