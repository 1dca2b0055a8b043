/*
 * A response state whose exit is silenced for a StopEvent: leaving on a StopEvent skips both
 * base.OnExit and ParamedExited, while any other event exits normally.
 */
using ReelsEngine.BaseGame.GameStateMachine.Events;
using ReelsEngine.BaseGame.ReelNetAPI;
using Evtero.Fsm;
using Evtero.Events;

namespace ReelsEngine.BaseGame.GameStateMachine.States
{
	public class StopState<TResponse> : ResponseState<TResponse> where TResponse : SpinResponse
	{
		public StopState(BaseState parent, string id, ResponseHolder<TResponse> responseHolder) : base(parent, id, responseHolder)
		{
		}

		protected override void OnExit(Event e)
		{
			if (!(e is StopEvent))
			{
				base.OnExit(e);
			}
		}
	}
}
