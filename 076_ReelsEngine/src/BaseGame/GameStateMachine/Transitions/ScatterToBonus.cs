/*
 * Matches a response whose IsBonus is set, with no other condition. ScatterToFreeSpin,
 * ScatterToRegularSpin and ScatterToEndFreespin all require IsBonus false, so among them a bonus
 * response matches only this one.
 */
using Evtero.Fsm;
using ReelsEngine.BaseGame.GameStateMachine.Events;
using ReelsEngine.BaseGame.GameStateMachine.Transitions.Infra;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ReelsEngine.BaseGame.GameStateMachine.Transitions
{
	public class ScatterToBonus<TResponse> : ResponseTransition<TResponse> where TResponse : SpinResponse
	{
		public ScatterToBonus(AbstractState targetState, ResponseHolder<TResponse> responseHolder) : base(targetState, responseHolder) {}

		protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
		{
			return re.Response.IsBonus;
		}
	}
}
