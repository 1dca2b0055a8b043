/*
 * A base for transitions that match on a spin response. EventTest takes only a ResponseEvent of
 * the same TResponse and leaves the decision to ResponseEventTest, which can also read the
 * holder's previous response.
 */
using Evtero.Fsm;
using ReelsEngine.BaseGame.GameStateMachine.Events;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ReelsEngine.BaseGame.GameStateMachine.Transitions.Infra
{
	public abstract class ResponseTransition<TResponse> : AbstractTransition, IResponseTransition<TResponse> where TResponse : SpinResponse
	{
		private readonly ResponseHolder<TResponse>	_responseHolder;

		protected ResponseTransition(AbstractState targetState, ResponseHolder<TResponse> responseHolder) : base(targetState)
		{
			_responseHolder = responseHolder;
		}
		public TResponse CurrentResponse => _responseHolder.CurrentResponse;

		public TResponse PreviousResponse => _responseHolder.PreviousResponse;

		public override bool EventTest(Evtero.Events.Event e)
		{
			// Any other event, or a ResponseEvent of another response type, makes the cast null
			// and the result false.
			var re = e as ResponseEvent<TResponse>;
			return re != null && ResponseEventTest(re);
		}

		protected abstract bool ResponseEventTest(ResponseEvent<TResponse> re);
	}
}
