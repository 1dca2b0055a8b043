using ReelsEngine.BaseGame.GameStateMachine.Events;
using ReelsEngine.BaseGame.GameStateMachine.Transitions.Infra;

namespace ReelsEngine.BaseGame.GameStateMachine.Transitions
{
	/// <summary>
	/// Defines a transition from a state called 'EndOfFreeSpins' to a state called 'Idle'.
	/// This transition is activated when the response to the Spin Request indicates that there are
	/// no bonus features or scatter to process.
	/// </summary>
	public class EndFreeSpinToIdle<TResponse> : ResponseTransition<TResponse> where TResponse : ReelsEngine.BaseGame.ReelNetAPI.SpinResponse
	{
		public EndFreeSpinToIdle(Evtero.Fsm.AbstractState targetState, ResponseHolder<TResponse> responseHolder)
			: base(targetState, responseHolder)
		{ }

		protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
		{
			return !re.Response.IsBonus && !re.Response.IsScatter;
		}
	}
}
