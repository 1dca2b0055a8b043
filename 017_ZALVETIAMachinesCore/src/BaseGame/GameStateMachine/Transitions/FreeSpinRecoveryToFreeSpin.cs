/*
 * Moves from free-spin recovery to free spin when the response lists at least one free spin.
 * RepostEvent sends a fresh SpinEvent to the root of the source state, so the next free spin can
 * be requested.
 */
namespace ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions;

using Evtero.Fsm;
using Evtero.Events;

using Events;
using Infra;

using ReelNetAPI;

public class FreeSpinRecoveryToFreeSpin<TResponse> : RepostResponseTransition<TResponse> where TResponse : SpinResponse
{
    public FreeSpinRecoveryToFreeSpin(AbstractState targetState, ResponseHolder<TResponse> responseHolder) : base(targetState, responseHolder)
    {
    }

    protected override void RepostEvent()
    {
        SourceState.Root.SendEvent(new SpinEvent());
    }

    protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
    {
        return re.Response.FreeSpins.Count > 0;
    }
}
