namespace ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions.Infra;

using Evtero.Fsm;

/// <summary>
/// Posts a follow-up event once it has finished, so the machine goes on without new input.
/// </summary>
public abstract class RepostTransition : TransitionBase
{
    protected RepostTransition(AbstractState targetState) : base(targetState)
    {
    }

    protected override void OnFinished()
    {
        base.OnFinished();
        RepostEvent();
    }

    protected abstract void RepostEvent();
}
