/*
 * Matches a response with Count above 0, no bonus and IsBegin false, the complement of
 * InitToBeginFreeSpin on IsBegin. Count 2 with IsBegin false matches here; Count 0 never does.
 */
using Evtero.Fsm;
using ReelsEngine.BaseGame.GameStateMachine.Events;
using ReelsEngine.BaseGame.GameStateMachine.Transitions.Infra;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ReelsEngine.BaseGame.GameStateMachine.Transitions
{
	public class InitToFreeSpinRecovery<TResponse> : ResponseTransition<TResponse> where TResponse : SpinResponse
	{
		public InitToFreeSpinRecovery(AbstractState targetState, ResponseHolder<TResponse> responseHolder) : base(targetState, responseHolder) {}

		protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
		{
			return re.Response.FreeSpins.Count > 0		&&
					!re.Response.IsBonus				&&
					!re.Response.FreeSpins.IsBegin;
		}
	}
}
