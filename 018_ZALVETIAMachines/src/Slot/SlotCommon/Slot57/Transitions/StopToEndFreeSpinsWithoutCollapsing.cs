/*
 * Leads from Stop to EndOfFreeSpins when free spins run out on a plain result with no bonus,
 * scatter or collapse.
 */
using ReelsEngine.BaseGame.GameStateMachine;
using Evtero.Events;
using Evtero.Fsm;
using Evtero.Actions;
using ReelsEngine.BaseGame.GameStateMachine.Transitions;
using ReelsEngine.BaseGame.GameStateMachine.Transitions.Infra;
using ReelsEngine.BaseGame.GameStateMachine.Events;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.SlotCommon.Slot57.Transitions
{
	class StopToEndFreeSpinsWithoutCollapsing<TResponse>:ResponseTransition<TResponse> where TResponse:SpinResponse
	{

		public StopToEndFreeSpinsWithoutCollapsing (AbstractState targetState, ResponseHolder<TResponse> responseHolder) : base(targetState,responseHolder)
		{
		}

		protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
		{
			// For example, a response that is not a bonus, scatter or collapse and has no free
			// spins, after one with 1 free spin, passes; a collapsing response always fails.
			return !re.Response.IsBonus && !re.Response.IsScatter && !re.Response.IsCollapsing && re.Response.FreeSpins.Count == 0 && base.PreviousResponse.FreeSpins.Count > 0;
		}
	}
}
