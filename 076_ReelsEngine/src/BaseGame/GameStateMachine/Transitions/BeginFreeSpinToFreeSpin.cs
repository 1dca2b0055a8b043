using Evtero.Fsm;
using ReelsEngine.BaseGame.GameStateMachine.Transitions.Infra;
using ReelsEngine.BaseGame.GameStateMachine.Events;

namespace ReelsEngine.BaseGame.GameStateMachine.Transitions
{
	/// <summary>
	/// Defines a transition from a state called 'BeginFreeSpin' to a state called 'FreeSpin'.
	/// This transition is activated when the response to the Spin Request includes freespin data.
	/// </summary>
	public class BeginFreeSpinToFreeSpin<TResponse> : RepostResponseTransition<TResponse> where TResponse : ReelsEngine.BaseGame.ReelNetAPI.SpinResponse
	{
		public BeginFreeSpinToFreeSpin(Evtero.Fsm.AbstractState targetState, ResponseHolder<TResponse> responseHolder)
			: base(targetState, responseHolder)
		{

		}

		protected override void RepostEvent()
		{
			SourceState.Root.SendEvent(new SpinEvent());
		}

		protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
		{
			// Any non-empty free-spin list qualifies; IsBegin is not checked here.
			return re.Response.FreeSpins.Count > 0;
		}
	}
}
