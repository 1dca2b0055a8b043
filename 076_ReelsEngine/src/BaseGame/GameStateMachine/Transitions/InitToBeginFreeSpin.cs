/*
 * Matches a response with free spins left, no bonus and IsBegin set. For example, Count 5, IsBonus
 * false and IsBegin true matches here, while the same response with IsBegin false matches
 * InitToFreeSpinRecovery instead.
 */
using Evtero.Fsm;
using ReelsEngine.BaseGame.GameStateMachine.Events;
using ReelsEngine.BaseGame.GameStateMachine.Transitions.Infra;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ReelsEngine.BaseGame.GameStateMachine.Transitions
{
	public class InitToBeginFreeSpin<TResponse> : ResponseTransition<TResponse> where TResponse : SpinResponse
	{
		public InitToBeginFreeSpin(AbstractState targetState, ResponseHolder<TResponse> responseHolder) : base(targetState, responseHolder) {}

		protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
		{
			return	re.Response.FreeSpins.Count > 0		&&
					!re.Response.IsBonus				&&
					re.Response.FreeSpins.IsBegin;
		}
	}
}
