using ReelsEngine.BaseGame.GameStateMachine.Events;
using ReelsEngine.BaseGame.GameStateMachine.Transitions.Infra;

namespace ReelsEngine.BaseGame.GameStateMachine.Transitions
{
	/// <summary>
	/// Defines a transition from a state called 'Bonus' to a state called 'Scatter'.
	/// This transition is activated when the response to the Spin Request indicates scatter. 
	/// </summary>
	public class BonusToScatter<TResponse> : ResponseTransition<TResponse> where TResponse : ReelsEngine.BaseGame.ReelNetAPI.SpinResponse
	{
		public BonusToScatter(Evtero.Fsm.AbstractState targetState, ResponseHolder<TResponse> responseHolder)
			: base(targetState, responseHolder)
		{ }

		protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
		{
			return re.Response.IsScatter;
		}
	}
}
