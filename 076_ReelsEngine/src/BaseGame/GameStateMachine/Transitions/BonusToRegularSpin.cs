using ReelsEngine.BaseGame.GameStateMachine.Events;
using ReelsEngine.BaseGame.GameStateMachine.Transitions.Infra;

namespace ReelsEngine.BaseGame.GameStateMachine.Transitions
{
	/// <summary>
	/// Defines a transition from a state called 'Bonus' to a state called 'RegularSpin'.
	/// This transition is activated when the response to the Spin Request indicates no scatter,
	/// no freespins, and a previous response (if any) includes no freespins. 
	/// </summary>
	public class BonusToRegularSpin<TResponse> : RepostResponseTransition<TResponse> where TResponse : ReelsEngine.BaseGame.ReelNetAPI.SpinResponse
	{
		public BonusToRegularSpin(Evtero.Fsm.AbstractState targetState, ResponseHolder<TResponse> responseHolder)
			: base(targetState, responseHolder)
		{ }

		protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
		{
			return
				!re.Response.IsScatter &&
				(PreviousResponse == null || PreviousResponse.FreeSpins.Count == 0) &&
				re.Response.FreeSpins.Count == 0;
		}
	}
}
