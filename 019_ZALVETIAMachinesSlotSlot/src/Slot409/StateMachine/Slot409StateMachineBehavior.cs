/*
 * Adds this slot's state machine rules on top of the jackpot, general and hold-and-win behaviours
 * it requires. On entering Scatter it sends the response event. Scatter and Stop lead to ExtraWin
 * through StopToExtraWin, and ExtraWin returns to Scatter when the scatter condition holds,
 * reusing the action of the Stop-to-Scatter transition. InitGame can go to RespinsRecovery. All
 * conditions are looked up by name from the condition provider while the transitions are
 * configured.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions.ExtraWin;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions.Infra;
using ZALVETIA.Machines.Core.BaseGame.GenericStateMachine;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Slot.Slot.Slot252.Transitions;
using Evtero.Fsm;
using ConditionalTransition =
    ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions.Infra.ConditionalTransition;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.StateMachine;

public class Slot409StateMachineBehavior<TResponse> : StateMachineBehaviorBase<TResponse>
    where TResponse : SpinResponse
{
    private readonly IConditionProvider _conditionProvider;
    public override StateMachineBehavior BehaviorType => StateMachineBehavior.Slot409;

    public Slot409StateMachineBehavior(ResponseHolder<TResponse> responseHolder, IConditionProvider conditionProvider)
        : base(responseHolder)
    {
        _conditionProvider = conditionProvider;
    }

    protected override IEnumerable<StateMachineBehavior> GetRequiredBehavior()
    {
        yield return StateMachineBehavior.JackpotFsm;
        yield return StateMachineBehavior.GeneralFsm;
        yield return StateMachineBehavior.HoldNWinFsm;
    }

    protected override void ConfigureStates(IStateMachineBehaviorBuilder builder, 
        ExclusiveState stm)
    {
        builder
            .OnState("Scatter")
            .SubscribeOnEntered(() => SendResponseEvent(stm));
    }

    protected override void ConfigureTransitions(IStateMachineBehaviorBuilder builder)
    {
        var isExtraWin = _conditionProvider.GetCondition<ICondition>("IsExtraWin");
        var isScatter = _conditionProvider.GetCondition<ICondition>("IsScatter");
        var startFreeSpinsCondition = _conditionProvider.GetCondition<ICondition>("IsFreeSpinsStart");
        // The local function ignores both responses it is given and only asks the free-spins-start
        // condition, so its result depends only on that condition's own state.
        bool StartFreeSpinCondition(SpinResponse response, SpinResponse spinResponse) => startFreeSpinsCondition
            .IsSatisfied();

        builder
            .From("Scatter")
            .MakeTransitionTo<StopToExtraWin<TResponse>>("ExtraWin",
                t => new StopToExtraWin<TResponse>(t,
                    ResponseHolder,
                    isExtraWin,
                    new ResponseFuncCondition<SpinResponse>(StartFreeSpinCondition)
                ));

        // TakeActionFromTransition gives this transition the action of the StopToScatter
        // transition from Stop to Scatter, so both ways into Scatter share that action.
        builder
            .From("ExtraWin")
            .BuildTransitionTo<ConditionalTransition>("Scatter",
                t => new ConditionalTransition(t, isScatter))
            .TakeActionFromTransition<StopToScatter<TResponse>>("Stop",
                "Scatter");

        // Stop reaches ExtraWin through the same transition type that Scatter uses.
        builder.From("Stop")
            .RefreshTransitionTo<StopToExtraWin<TResponse>>("ExtraWin");

        // Game start can enter RespinsRecovery through a transition type taken from Slot252, given
        // the response holder.
        builder.From("InitGame")
            .MakeTransitionTo<Slot252InitToRespinsRecoveryTransition<TResponse>>("RespinsRecovery",
                t => new Slot252InitToRespinsRecoveryTransition<TResponse>(t, ResponseHolder));
    }
}
