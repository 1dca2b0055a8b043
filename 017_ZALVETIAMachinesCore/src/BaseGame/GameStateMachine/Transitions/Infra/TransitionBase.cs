namespace ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions.Infra;

using Evtero.Actions.Interval;
using Evtero.Fsm;

using GenericStateMachine;

/// <summary>
/// Base of the game's transitions, which the generic state machine holds and observes.
/// </summary>
public abstract class TransitionBase : AbstractTransition, ITransition
{
    protected TransitionBase(AbstractState targetState) : base(targetState)
    {
    }

    public AbstractIntervalAction TransitionAction => Action;
}
