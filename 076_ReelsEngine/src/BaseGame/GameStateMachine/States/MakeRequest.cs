/*
 * A leaf state that, once entered, awaits a spin request before it finishes entering. When the
 * response arrives, it moves the holder's current response into previous and stores the new one as
 * current. It then raises the entered hooks and posts a ResponseEvent to the root, so that
 * response transitions can pick the next state. The holder is where the transitions and other
 * states read the same current and previous responses.
 */
using System.Collections.Generic;
using Evtero.Events;
using Evtero.Fsm;
using ReelsEngine.BaseGame.GameStateMachine.Events;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ReelsEngine.BaseGame.GameStateMachine.States
{
	public class MakeRequest<TResponse> : BaseState, IResponseState<TResponse> where TResponse : SpinResponse
	{
		private readonly ISpinRequestor<TResponse>	_requestor;
		private readonly ResponseHolder<TResponse>	_responseHolder;
		public TResponse 							CurrentResponse	=> _responseHolder.CurrentResponse;
		public TResponse 							PreviousResponse => _responseHolder.PreviousResponse;
		/// <summary>
		/// These events start with empty delegates, so they can be invoked when nothing has
		/// subscribed.
		/// </summary>
		public event		StateParamedAction<TResponse> ParamedEntering = delegate { };
		public event		StateParamedAction<TResponse> ParamedEntered = delegate { };
		public event		StateParamedAction<TResponse> ParamedExited = delegate { };

		public MakeRequest(BaseState parent, ISpinRequestor<TResponse> requestor, ResponseHolder<TResponse> responseHolder, string id)
			: base(parent)
		{
			_requestor 	= requestor;
			_responseHolder = responseHolder;
			Id = id;
		}

		private async void DoRequest(Event e)
		{
			var response = await _requestor.DoRequest();
			// A null result stops here: base.OnEntered, ParamedEntered and the ResponseEvent are
			// all skipped, so no response transition is triggered.
			if (response == null)
			{
				return;
			}
			// Previous must be copied before current is overwritten: after spins A then B,
			// previous is A and current is B.
			_responseHolder.PreviousResponse	= _responseHolder.CurrentResponse;
			_responseHolder.CurrentResponse 	= response;
			base.OnEntered(e);
			ParamedEntered(CurrentResponse, PreviousResponse);
			Root.SendEvent(new ResponseEvent<TResponse>(response));
		}

		/// <summary>
		/// base.OnEntered is not called here. DoRequest calls it after the await, so entering
		/// completes only once a response has arrived.
		/// </summary>
		protected override void OnEntered(Event e)
		{
			DoRequest(e);
		}

		protected override void OnEntering(Event e)
		{
			base.OnEntering(e);
			ParamedEntering(CurrentResponse, PreviousResponse);
		}

		protected override void OnExit(Event e)
		{
			base.OnExit(e);
			ParamedExited(CurrentResponse, PreviousResponse);
		}

		public override IReadOnlyList<AbstractState> GetActiveStates()
		{
			// There are no child states
			return new List<AbstractState>();
		}

		protected override void ProcessTriggeredTransitions(Event e, AbstractTransition transition)
		{
		}
	}
}
