namespace ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions;

using Evtero.Fsm;
using Evtero.Events;

using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions.Infra;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Events;

/// <summary>
/// Moves from bonus to begin free spin when the response has no scatter, has free spins and marks
/// their start. It shares the first two checks with BonusToFreeSpin, which needs IsBegin false, so
/// IsBegin alone decides between them. RepostEvent then sends a SpinEvent to the root.
/// </summary>
public class BonusToBeginFreeSpin<TResponse> : RepostResponseTransition<TResponse> where TResponse : SpinResponse
{
    public BonusToBeginFreeSpin(AbstractState targetState, ResponseHolder<TResponse> responseHolder) : base(targetState, responseHolder)
    {
    }
    protected override void RepostEvent()
    {
        SourceState.Root.SendEvent(new SpinEvent());
    }
    protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
    {
        return !re.Response.IsScatter && re.Response.FreeSpins.Count > 0 && re.Response.FreeSpins.IsBegin;
    }
}
