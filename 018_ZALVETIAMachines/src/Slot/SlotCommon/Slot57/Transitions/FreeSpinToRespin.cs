/*
 * Leads from a free spin to the respin state on a spin event. It fires when the current response
 * has at least one win line and the previous response had free spins. Both responses come from the
 * ResponseHolder shared with the other transitions, read when the test runs.
 */
using Evtero;
using Evtero.Events;
using Evtero.Actions;
using ReelsEngine.BaseGame.GameStateMachine;
using Evtero.Fsm;
using ReelsEngine.BaseGame.GameStateMachine.Transitions;
using ReelsEngine.BaseGame.GameStateMachine.Transitions.Infra;
using ReelsEngine.BaseGame.GameStateMachine.Events;
using ReelsEngine.BaseGame.ReelNetAPI;
namespace ZALVETIA.Machines.Slot.SlotCommon.Slot57.Transitions
{
	class FreeSpinToRespin<TResponse>:AbstractTransition, IResponseTransition<TResponse> where TResponse:SpinResponse
	{
		private readonly ResponseHolder<TResponse> responseHolder;

		/// <summary>
		/// The second base argument is passed as null; the target state comes from the caller.
		/// </summary>
		public FreeSpinToRespin (AbstractState targetState, ResponseHolder<TResponse> responseHolder) : base(targetState, null)
		{
			this.responseHolder = responseHolder;
		}

		public override bool EventTest(Event e)
		{
			// The null check on PreviousResponse comes before its FreeSpins are read, so a first
			// spin with no previous response returns false. For example, 2 win lines now after a
			// response with 3 free spins passes.
			return e is SpinEvent && CurrentResponse.WinLines.Count > 0 && PreviousResponse != null && PreviousResponse.FreeSpins.Count > 0;
			
		}

		public TResponse CurrentResponse
		{
			get { return responseHolder.CurrentResponse; }
		}

		public TResponse PreviousResponse
		{
			get { return responseHolder.PreviousResponse;}
		}
	}
}
