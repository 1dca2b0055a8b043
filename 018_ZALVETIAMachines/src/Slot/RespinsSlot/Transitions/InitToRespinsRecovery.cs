/*
 * At start-up, routes a response with re-spins pending to re-spin recovery, but only when it is
 * not a bonus and carries no free spins; the scatter flag is not checked.
 */
namespace ZALVETIA.Machines.Slot.RespinsSlot.Transitions;

using Evtero.Fsm;

using ZALVETIA.Machines.Core.BaseGame.GameStateMachine;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Events;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions.Infra;
using ZALVETIA.Machines.Core.ReelNetAPI;

/// <summary>The game opened with re-spins left to play, outside a bonus and free spins.</summary>
public class InitToRespinsRecovery<TResponse> : ResponseTransition<TResponse> where TResponse : SpinResponse
{
    public InitToRespinsRecovery(AbstractState targetState, ResponseHolder<TResponse> responseHolder) : base(targetState, responseHolder)
    {
    }

    protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
    {
        // Example: ReSpinCount 2 with FreeSpins.Count 0 passes; with FreeSpins.Count 1 it fails.
        return re.Response.ReSpinCount > 0 && !re.Response.IsBonus && re.Response.FreeSpins.Count == 0;
    }
}
