/*
 * Defines a response-driven transition, added to the Idle state in Slot135GameStateMachine, that
 * leaves Idle for its target state whenever the held spin response reports a bonus.
 */
using Evtero.Fsm;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.GameStateMachine.Events;
using ReelsEngine.BaseGame.GameStateMachine.Transitions.Infra;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.Slot.Slot135;

public class IdleToBonus<TResponse> : ResponseTransition<TResponse> where TResponse : SpinResponse
{
	public IdleToBonus(AbstractState targetState, ResponseHolder<TResponse> responseHolder) : base(targetState, responseHolder)
	{
	}

	protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
	{
		return re.Response.IsBonus;
	}
}
