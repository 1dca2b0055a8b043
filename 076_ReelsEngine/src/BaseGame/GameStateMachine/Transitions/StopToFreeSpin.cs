/*
 * Matches a continuing free spin: no bonus or scatter, Count above 0 and IsBegin false; a response
 * with IsBegin set matches StopToBeginFreeSpin instead. After finishing it posts a SpinEvent
 * rather than the response.
 */
using Evtero.Events;
using Evtero.Fsm;
using ReelsEngine.BaseGame.GameStateMachine.Events;
using ReelsEngine.BaseGame.GameStateMachine.Transitions.Infra;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ReelsEngine.BaseGame.GameStateMachine.Transitions
{
	public class StopToFreeSpin<TResponse> : RepostResponseTransition<TResponse> where TResponse : SpinResponse
	{
		public StopToFreeSpin(AbstractState targetState, ResponseHolder<TResponse> responseHolder) : base(targetState, responseHolder) {}

		protected override void RepostEvent()
		{
			SourceState.Root.SendEvent(new SpinEvent());
		}

		protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
		{
			return	!re.Response.IsBonus	&&
					!re.Response.IsScatter	&&					
					re.Response.FreeSpins.Count > 0	&&
					!re.Response.FreeSpins.IsBegin;
		}
	}
}
