/*
 * Moves from bonus to free spin when the response has no scatter and has free spins that do not
 * start here, so it continues a series already under way. BonusToBeginFreeSpin handles the
 * starting case. RepostEvent sends a SpinEvent to the root.
 */
namespace ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions;

using Evtero.Fsm;
using Evtero.Events;

using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Events;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions.Infra;
using ZALVETIA.Machines.Core.ReelNetAPI;

public class BonusToFreeSpin<TResponse> : RepostResponseTransition<TResponse> where TResponse : SpinResponse
{
    public BonusToFreeSpin(AbstractState targetState, ResponseHolder<TResponse> responseHolder) : base(targetState, responseHolder)
    {
    }
    protected override void RepostEvent()
    {
        SourceState.Root.SendEvent(new SpinEvent());
    }
    protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
    {
        return !re.Response.IsScatter && re.Response.FreeSpins.Count > 0 && !re.Response.FreeSpins.IsBegin;
    }
}
