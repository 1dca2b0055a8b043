namespace ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions;

using Evtero.Events;
using Evtero.Fsm;

using Events;
using Infra;

using ReelNetAPI;

/// <summary>
/// Taken while free spins go on; a spin is posted so the next free spin starts by itself.
/// </summary>
public class StopToFreeSpin<TResponse> : RepostResponseTransition<TResponse> where TResponse : SpinResponse
{
    public StopToFreeSpin(AbstractState targetState, ResponseHolder<TResponse> responseHolder) : base(targetState, responseHolder)
    {
    }

    protected override void RepostEvent()
    {
        ((BaseState)SourceState.Root).SendEvent(new SpinEvent());
    }

    protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
    {
        return !re.Response.IsBonus
            && !re.Response.IsScatter
            && re.Response.FreeSpins.Count > 0
            && !re.Response.FreeSpins.IsBegin;
    }
}
