/*
 * Adds the Slot424 layer on top of the slot and respin state machine behaviors: an instant-win
 * state entered after a stop, plus an extra-win route out of the end of free spins. Entering
 * either the scatter state or the instant-win state sends the response event to the machine. After
 * the instant-win state, routing mirrors the usual stop routes to regular spin, free spin,
 * scatter, extra win, end of free spins, bonus and the start of respins.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions.ExtraWin;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions.Infra;
using ZALVETIA.Machines.Core.BaseGame.GenericStateMachine;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Core.StateMachine.Extensions;
using ZALVETIA.Machines.Slot.RespinsSlot.Transitions;
using Evtero.Fsm;
using static ZALVETIA.Machines.Core.Conditions.ConditionExtensions;

namespace ZALVETIA.Machines.Slot.Slot.Slot424.StateMachine
{
    public class Slot424SlotStateMachineBehavior<TResponse> : StateMachineBehaviorBase<TResponse> where TResponse: SpinResponse
    {
        private readonly IConditionProvider _conditionProvider;

        public Slot424SlotStateMachineBehavior(IConditionProvider conditionProvider, ResponseHolder<TResponse> responseHolder) :base(responseHolder) {
            _conditionProvider = conditionProvider;
        }

        public override StateMachineBehavior BehaviorType => StateMachineBehavior.Slot424;

        protected override IEnumerable<StateMachineBehavior> GetRequiredBehavior()
        {
            // Both base behaviors are required because this one attaches to their states, such as
            // Stop, Scatter and BeginRespins.
            yield return StateMachineBehavior.Slot;
            yield return StateMachineBehavior.Respin;
        }
        
        protected override void ConfigureStates(IStateMachineBehaviorBuilder builder, ExclusiveState stm)
        {
            builder.OnState(SlotStateMachineStates.Scatter)
                .SubscribeOnEntered(() => SendResponseEvent(stm));
            builder.AddResponseState(Slot424StateMachineStates.InstantWinState)
                .SubscribeOnEntered(() => SendResponseEvent(stm));
        }

        protected override void ConfigureTransitions(IStateMachineBehaviorBuilder builder)
        {
            // Instant win is taken only when the named condition holds and the current response is
            // not a scatter, so scatter responses keep their normal route.
            var isInstantWin = _conditionProvider.GetCondition<ICondition>("IsInstantWinTriggered").WrapForResponse<TResponse>().And(new ResponseFuncCondition<TResponse>((c, p) => !c.IsScatter).ToResponseCondition());
            var isFreeSpins = new IsFreeSpins<TResponse>();
            var isReSpins = new IsReSpins<TResponse>();
            // The regular-spin condition inverts a composite of the free-spin and respin
            // conditions, and it gates the extra-win route from the instant-win state.
            var regularSpinCondition = new CompositeResponseCondition<TResponse>(false, isFreeSpins, isReSpins).GetInverted();
            // Matches a respin run that ended on the last free spin. The previous response had
            // respins left and a positive respin total, the current one has none, neither has free
            // spins remaining, and the current free-spin total is positive. For example: previous
            // ReSpinCount 1, current 0, both FreeSpins empty, TotalFreeSpins 10.
            var conditionForRespinInLastFreeSpinSpin = new ResponseFuncCondition<TResponse>((c, p) => p != null && p.ReSpinCount > 0 && c.ReSpinCount == 0 && p.TotalReSpins > 0 && p.FreeSpins.Count == 0 && c.FreeSpins.Count == 0 && c.TotalFreeSpins > 0);
            var extraWinCondition = _conditionProvider.GetCondition<ICondition>("IsExtraWin");

            builder.From(SlotStateMachineStates.Stop)
                .MakeTransitionTo<ConditionalResponseTransition<TResponse>>(Slot424StateMachineStates.InstantWinState, t =>
                    new ConditionalResponseTransition<TResponse>(t, ResponseHolder, isInstantWin));
            // memo: extra win
            builder.From(SlotStateMachineStates.EndOfFreeSpins)
                .MakeTransitionTo<ConditionalResponseTransition<TResponse>>(SlotStateMachineStates.ExtraWin, t =>
                    new ConditionalResponseTransition<TResponse>(t, ResponseHolder, conditionForRespinInLastFreeSpinSpin));

            builder.From(Slot424StateMachineStates.InstantWinState)
                .MakeTransitionTo<StopToRegularSpin<TResponse>>(SlotStateMachineStates.RegularSpin, t =>
                    new StopToRegularSpin<TResponse>(t, ResponseHolder))
                .MakeTransitionTo<StopToFreeSpin<TResponse>>(SlotStateMachineStates.FreeSpin, t =>
                    new StopToFreeSpin<TResponse>(t, ResponseHolder))
                .MakeTransitionTo<StopToScatter<TResponse>>(SlotStateMachineStates.Scatter, t =>
                    new StopToScatter<TResponse>(t, ResponseHolder))
                .MakeTransitionTo<StopToExtraWin<TResponse>>(SlotStateMachineStates.ExtraWin, t =>
                    new StopToExtraWin<TResponse>(t, ResponseHolder, extraWinCondition, regularSpinCondition))
                .MakeTransitionTo<StopToEndFreeSpin<TResponse>>(SlotStateMachineStates.EndOfFreeSpins, t =>
                    new StopToEndFreeSpin<TResponse>(t, ResponseHolder))
                .MakeTransitionTo<StopToBonus<TResponse>>(SlotStateMachineStates.Bonus, t =>
                    new StopToBonus<TResponse>(t, ResponseHolder));
            // The begin-respins transition reuses the action defined for Stop to BeginRespins, so
            // leaving the instant-win state starts respins the same way a plain stop does.
            builder.From(Slot424StateMachineStates.InstantWinState)
                .BuildTransitionTo<StopToBeginRespins<TResponse>>(RespinStateMachineStates.BeginRespins, t =>
                    new StopToBeginRespins<TResponse>(t, ResponseHolder))
                .TakeActionFromTransition<StopToBeginRespins<TResponse>>(SlotStateMachineStates.Stop,
                    RespinStateMachineStates.BeginRespins);
        }
    }
}
