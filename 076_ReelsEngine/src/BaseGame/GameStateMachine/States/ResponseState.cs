/*
 * A leaf state that exposes the current and previous responses from its ResponseHolder. After each
 * base lifecycle call it passes those responses to the ParamedEntering, ParamedEntered or
 * ParamedExited event. Unlike MakeRequest, it makes no request and finishes entering right away.
 */
using Evtero.Events;
using Evtero.Fsm;
using ReelsEngine.BaseGame.ReelNetAPI;
using System.Collections.Generic;
using ReelsEngine.BaseGame.GameStateMachine.Events;

namespace ReelsEngine.BaseGame.GameStateMachine.States
{
	public class ResponseState<TResponse> : BaseState, IResponseState<TResponse> where TResponse : SpinResponse
	{
		private readonly ResponseHolder<TResponse> 	_responseHolder;
		/// <summary>
		/// Empty-delegate defaults let these hooks fire even when nothing has subscribed.
		/// </summary>
		public event StateParamedAction<TResponse> ParamedEntering = delegate { };
		public event StateParamedAction<TResponse> ParamedEntered = delegate { };
		public event StateParamedAction<TResponse> ParamedExited = delegate { };

		public ResponseState(BaseState parent, string id, ResponseHolder<TResponse> responseHolder)
			: base(parent)
		{
			_responseHolder = responseHolder;
			Id = id;
		}

		public TResponse CurrentResponse => _responseHolder.CurrentResponse;
		public TResponse PreviousResponse => _responseHolder.PreviousResponse;

		/// <summary>
		/// In each of the three overrides the base logic runs before the hook is raised, so
		/// handlers run after the base state bookkeeping.
		/// </summary>
		protected override void OnEntered(Event e)
		{
			base.OnEntered(e);
			ParamedEntered(CurrentResponse, PreviousResponse);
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
