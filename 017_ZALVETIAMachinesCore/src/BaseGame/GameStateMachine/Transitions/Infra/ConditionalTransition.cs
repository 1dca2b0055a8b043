namespace ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions.Infra;

using Evtero.Events;
using Evtero.Fsm;

using Conditions;

/// <summary>
/// Taken on the state's event when the condition holds at that moment (it reads what it needs itself).
/// </summary>
public class ConditionalTransition : TransitionBase
{
    private readonly ICondition _condition;

    public ConditionalTransition(AbstractState targetState, ICondition condition) : base(targetState)
    {
        _condition = condition;
    }

    public override bool EventTest(Event e) => _condition.IsSatisfied();
}
