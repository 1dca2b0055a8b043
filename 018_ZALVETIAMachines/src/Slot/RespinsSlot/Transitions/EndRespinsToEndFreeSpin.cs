namespace ZALVETIA.Machines.Slot.RespinsSlot.Transitions;

using Evtero.Fsm;

using ZALVETIA.Machines.Core.BaseGame.GameStateMachine;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Events;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions.Infra;
using ZALVETIA.Machines.Core.ReelNetAPI;

/// <summary>
/// Re-spins played in the last free spin: the free spins end (none left, the free spins still told as in play, as 442's
/// state machine reads the re-spins' end on the last free spin; or the last re-spin's answer took the last one).
/// </summary>
public class EndRespinsToEndFreeSpin<TResponse> : ResponseTransition<TResponse> where TResponse : SpinResponse
{
    public EndRespinsToEndFreeSpin(AbstractState targetState, ResponseHolder<TResponse> responseHolder) : base(targetState, responseHolder)
    {
    }

    protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
    {
        return !re.Response.IsBonus && !re.Response.IsScatter && re.Response.FreeSpins.Count == 0 && PreviousResponse != null
            && (PreviousResponse.FreeSpins.Count > 0 || re.Response.TotalFreeSpins > 0);
    }
}
