namespace ZALVETIA.Machines.Slot.RespinsSlot.Transitions;

using Evtero.Fsm;

using ZALVETIA.Machines.Core.BaseGame.GameStateMachine;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Events;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions.Infra;
using ZALVETIA.Machines.Core.ReelNetAPI;

/// <summary>Re-spins ended with free spins left: the next free spin is spun. A spin is posted, so the re-spin starts without input.</summary>
public class EndRespinsToFreeSpin<TResponse> : RepostResponseTransition<TResponse> where TResponse : SpinResponse
{
    public EndRespinsToFreeSpin(AbstractState targetState, ResponseHolder<TResponse> responseHolder) : base(targetState, responseHolder)
    {
    }

    protected override void RepostEvent()
    {
        ((BaseState)SourceState.Root).SendEvent(new SpinEvent());
    }

    protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
    {
        return !re.Response.IsBonus && !re.Response.IsScatter && re.Response.FreeSpins.Count > 0;
    }
}
