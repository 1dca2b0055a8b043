/*
 * Matches a scatter response without bonus, the same test as MakeRequestToStopScatter. The other
 * non-bonus Stop response transitions require IsScatter false, so scatter wins over free spins.
 */
using Evtero.Fsm;
using ReelsEngine.BaseGame.GameStateMachine.Events;
using ReelsEngine.BaseGame.GameStateMachine.Transitions.Infra;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ReelsEngine.BaseGame.GameStateMachine.Transitions
{
	public class StopToScatter<TResponse> : ResponseTransition<TResponse> where TResponse : SpinResponse
	{
		public StopToScatter(AbstractState targetState, ResponseHolder<TResponse> responseHolder) : base(targetState, responseHolder) {}

		protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
		{
			return !re.Response.IsBonus && re.Response.IsScatter;
		}
	}
}
