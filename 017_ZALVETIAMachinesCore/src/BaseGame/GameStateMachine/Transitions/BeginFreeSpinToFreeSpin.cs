/*
 * Moves from the begin-free-spin state to free spin when the response lists at least one free
 * spin. Its RepostEvent sends a fresh SpinEvent to the root of the source state, which the
 * free-spin state's SpinEvent transition can take up.
 */
namespace ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions;

using Evtero.Events;
using Evtero.Fsm;

using Events;
using Infra;

using ReelNetAPI;

public class BeginFreeSpinToFreeSpin<TResponse> : RepostResponseTransition<TResponse> where TResponse : SpinResponse
{
    public BeginFreeSpinToFreeSpin(AbstractState targetState, ResponseHolder<TResponse> responseHolder) : base(targetState, responseHolder)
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
