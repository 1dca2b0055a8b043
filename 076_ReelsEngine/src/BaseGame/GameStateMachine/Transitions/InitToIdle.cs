/*
 * Matches only a plain response: no scatter, no bonus, zero free spins and ProceedEvaluation
 * false. If any one of these changes, for example Count becomes 1, it returns false.
 */
using Evtero.Fsm;
using ReelsEngine.BaseGame.GameStateMachine.Events;
using ReelsEngine.BaseGame.GameStateMachine.Transitions.Infra;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ReelsEngine.BaseGame.GameStateMachine.Transitions
{
	public class InitToIdle<TResponse> : ResponseTransition<TResponse> where TResponse : SpinResponse
	{
		public InitToIdle(AbstractState targetState, ResponseHolder<TResponse> responseHolder) : base(targetState, responseHolder) {}

		protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
		{
			var r = re.Response;
			return	!r.IsScatter 					&&
					!r.IsBonus 						&&
					r.FreeSpins.Count == 0 			&&
					!r.ProceedEvaluation;
		}
	}
}
