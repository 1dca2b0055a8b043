/*
 * Slot behaviour for the Slot450 state machine, declared to need the Base and SlotBase behaviours.
 * Entering the Scatter, Bonus or BonusRecovery state sends a response event through the machine.
 * It also removes the StopToExtraWin transition, so Stop no longer leads to ExtraWin through it.
 */
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions.ExtraWin;
using ZALVETIA.Machines.Core.BaseGame.GenericStateMachine;
using ZALVETIA.Machines.Core.ReelNetAPI;
using Evtero.Fsm;
using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.StateMachine;

public class Slot450SlotStateMachineBehavior<TResponse> : StateMachineBehaviorBase<TResponse>
    where TResponse : SpinResponse
{
    public override StateMachineBehavior BehaviorType => StateMachineBehavior.Slot;

    public Slot450SlotStateMachineBehavior(ResponseHolder<TResponse> responseHolder) : base(responseHolder)
    {
    }

    protected override IEnumerable<StateMachineBehavior> GetRequiredBehavior()
    {
        yield return StateMachineBehavior.Base;
        yield return StateMachineBehavior.SlotBase;
    }

    protected override void ConfigureStates(IStateMachineBehaviorBuilder builder, ExclusiveState stm)
    {
        // The same handler is attached to all three states, so each entry into any of them,
        // recovery included, sends the event.
        builder.OnState("Scatter")
            .SubscribeOnEntered(
                () => SendResponseEvent(stm)
            );
        builder.OnState("Bonus")
            .SubscribeOnEntered(
                () => SendResponseEvent(stm)
            );
        builder.OnState("BonusRecovery")
            .SubscribeOnEntered(
                () => SendResponseEvent(stm)
            );
    }

    protected override void ConfigureTransitions(IStateMachineBehaviorBuilder builder)
    {
        // Only the StopToExtraWin<TResponse> transition to "ExtraWin" is removed; other
        // transitions from Stop are untouched here.
        builder.From("Stop")
            .RemoveTransitionTo<StopToExtraWin<TResponse>>("ExtraWin");
    }
}
