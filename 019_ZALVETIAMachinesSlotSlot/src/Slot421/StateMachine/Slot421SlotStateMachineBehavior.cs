/*
 * Adjusts the shared slot state machine for Slot421. It requires the sound behavior to be present.
 * It sends the current response event whenever the Scatter, Bonus or BonusRecovery state is
 * entered. It removes the default ExtraWin transitions from EndOfFreeSpins, Stop and Bonus. It
 * replaces Bonus's default exits to EndOfFreeSpins and RegularSpin with two conditional exits,
 * which Bonus and BonusRecovery share: one to EndOfFreeSpins and one to Idle.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions.ExtraWin;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions.Infra;
using ZALVETIA.Machines.Core.BaseGame.GenericStateMachine;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Core.ReelNetAPI;
using Evtero.Fsm;
using StateMachineBehavior = ZALVETIA.Machines.Core.BaseGame.GenericStateMachine.StateMachineBehavior;

namespace ZALVETIA.Machines.Slot.Slot.Slot421.StateMachine
{
    public class Slot421SlotStateMachineBehavior<TResponse> : StateMachineBehaviorBase<TResponse> where TResponse : SpinResponse
    {
        private readonly IConditionProvider _conditionProvider;

        /// <summary>
        /// Identifies this behavior as the slot behavior to the shared behavior framework.
        /// </summary>
        public override StateMachineBehavior BehaviorType => StateMachineBehavior.Slot;

        public Slot421SlotStateMachineBehavior(ResponseHolder<TResponse> responseHolder, IConditionProvider conditionProvider) : base(responseHolder)
        {
            _conditionProvider = conditionProvider;
        }

        protected override IEnumerable<StateMachineBehavior> GetRequiredBehavior()
        {
            // Sound is the only behavior declared as required.
            yield return StateMachineBehavior.Sound;
        }

        protected override void ConfigureStates(IStateMachineBehaviorBuilder builder, ExclusiveState stm)
        {
            // All three bonus-related states send the response event on entry, so the rest of the
            // machine receives the response whether the bonus starts normally or from recovery.
            builder.OnState("Scatter")
                .SubscribeOnEntered(() => SendResponseEvent(stm));
            builder.OnState("Bonus")
                .SubscribeOnEntered(() => SendResponseEvent(stm));
            builder.OnState("BonusRecovery")
                .SubscribeOnEntered(() => SendResponseEvent(stm));
        }

        protected override void ConfigureTransitions(IStateMachineBehaviorBuilder builder)
        {
             // Both conditions are looked up once when transitions are configured. They are then
             // evaluated each time the transitions below are checked.
             var bonusToEndFreeSpinsFix = _conditionProvider.GetCondition<ICondition>("IsBonusGameOnLastFreeSpin");
             var nextSpinIsRegularSpin = _conditionProvider.GetCondition<ICondition>("NextSpinIsRegularSpin");

            // Dropping these ExtraWin transitions means EndOfFreeSpins, Stop and Bonus no longer
            // reach ExtraWin through the default transitions.
            builder.From("EndOfFreeSpins")
                .RemoveTransitionTo<EndOfFreeSpinExtraWinTransition<TResponse>>("ExtraWin");

            builder.From("Stop")
                .RemoveTransitionTo<StopToExtraWin<TResponse>>("ExtraWin");

            builder.From("Bonus")
                .RemoveTransitionTo<StopToExtraWin<TResponse>>("ExtraWin");
            builder.From("Bonus")
                .RemoveTransitionTo<BonusToEndFreeSpin<TResponse>>("EndOfFreeSpins");
            // Bonus goes to EndOfFreeSpins whenever IsBonusGameOnLastFreeSpin holds.
            builder.From("Bonus")
                .MakeTransitionTo<ConditionalTransition>("EndOfFreeSpins", t =>
                    new ConditionalTransition(t, bonusToEndFreeSpinsFix))
                .MakeTransitionTo<ConditionalTransition>("Idle", t => new ConditionalTransition(t,
                    new FuncCondition(() => !bonusToEndFreeSpinsFix.IsSatisfied() && nextSpinIsRegularSpin.IsSatisfied()))
                );

            // BonusRecovery gets the same pair of conditional exits as Bonus, so a recovered bonus
            // leaves by the same rules.
            builder.From("BonusRecovery")
                .MakeTransitionTo<ConditionalTransition>("EndOfFreeSpins", t =>
                    new ConditionalTransition(t, bonusToEndFreeSpinsFix))
                .MakeTransitionTo<ConditionalTransition>("Idle", t => new ConditionalTransition(t,
                    new FuncCondition(() => !bonusToEndFreeSpinsFix.IsSatisfied() && nextSpinIsRegularSpin.IsSatisfied()))
                );

            // With the default Bonus-to-RegularSpin transition removed, only the conditional exits
            // configured above lead Bonus back to regular play.
            builder.From("Bonus")
                .RemoveTransitionTo<BonusToRegularSpin<TResponse>>("RegularSpin");
        }
    }
}
