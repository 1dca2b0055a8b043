/*
 * A base for response transitions that send one more event to the root after they finish.
 * EventTest accepts only a ResponseEvent of the same TResponse and then defers to the subclass's
 * ResponseEventTest.
 */
using Evtero.Events;
using Evtero.Fsm;
using ReelsEngine.BaseGame.GameStateMachine.Events;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ReelsEngine.BaseGame.GameStateMachine.Transitions.Infra
{
	public abstract class RepostResponseTransition<TResponse> : RepostTransition, IResponseTransition<TResponse> where TResponse : SpinResponse
	{
		private readonly ResponseHolder<TResponse> _responseHolder;
		public TResponse CurrentResponse => _responseHolder.CurrentResponse;
		public TResponse PreviousResponse => _responseHolder.PreviousResponse;

		protected RepostResponseTransition(AbstractState targetState, ResponseHolder<TResponse> responseHolder) : base(targetState)
		{
			_responseHolder = responseHolder;
		}

		/// <summary>
		/// The default repost resends the holder's current response, so the newly entered state can
		/// route on it again; subclasses may post a different event instead.
		/// </summary>
		protected override void RepostEvent()
		{
			SourceState.Root.SendEvent(new ResponseEvent<TResponse>(CurrentResponse));
		}

		public override bool EventTest(Event e)
		{
			// A failed cast gives null, which returns false before ResponseEventTest is called.
			var re = e as ResponseEvent<TResponse>;
			return re != null && ResponseEventTest(re);
		}

		protected abstract bool ResponseEventTest(ResponseEvent<TResponse> re);
	}
}
