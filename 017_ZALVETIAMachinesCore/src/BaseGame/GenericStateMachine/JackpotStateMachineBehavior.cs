/*
 * Adds jackpot handling on top of the Regular and ExtraWin behaviors. It registers a "Jackpot"
 * response state that, once entered, sends the current response to the state machine as an event.
 * A transition from "Stop" into it is guarded by the "IsAnyJackpot" condition. Exits from
 * "Jackpot" reuse the Stop transition types toward the follow-up states. Conditions are fetched by
 * name from the condition provider while transitions are configured, not when they fire.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions.ExtraWin;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions.Infra;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Core.ReelNetAPI;
using Evtero.Fsm;

namespace ZALVETIA.Machines.Core.BaseGame.GenericStateMachine
{
    public class JackpotStateMachineBehavior<TResponse> : StateMachineBehaviorBase<TResponse>
        where TResponse : SpinResponse
    {
        private readonly IConditionProvider _conditionProvider;

        public override StateMachineBehavior BehaviorType => StateMachineBehavior.Jackpot;

        public JackpotStateMachineBehavior(ResponseHolder<TResponse> responseHolder, IConditionProvider conditionProvider) : base(responseHolder)
        {
            _conditionProvider = conditionProvider;
        }

        protected override IEnumerable<StateMachineBehavior> GetRequiredBehavior()
        {
            // Both must be applied before this behavior so that the "Stop" state already exists
            // when From looks it up; that lookup throws for an unknown id.
            yield return StateMachineBehavior.Regular;
            yield return StateMachineBehavior.ExtraWin;
        }
        protected override void ConfigureStates(IStateMachineBehaviorBuilder builder, ExclusiveState stm)
        {
            builder
                .AddResponseState("Jackpot")
                .SubscribeOnEntered(() => SendResponseEvent(stm));
        }

        protected override void ConfigureTransitions(IStateMachineBehaviorBuilder builder)
        {
            var isFreeSpinCondition = new IsFreeSpins<TResponse>();
            var isReSpinCondition = new IsReSpins<TResponse>();
            
            // The inverse of the combined free-spin and re-spin condition, passed to
            // StopToExtraWin together with the ExtraWin condition.
            var regularSpinCondition = new CompositeResponseCondition<TResponse>(false, isFreeSpinCondition, isReSpinCondition).GetInverted();

            var extraWinCondition = _conditionProvider.GetCondition<ICondition>("IsExtraWin");
            var jackpotCondition = _conditionProvider.GetCondition<IResponseCondition<TResponse>>("IsAnyJackpot");
            var isFreeSpinsEnd = _conditionProvider.GetCondition<IResponseCondition<TResponse>>("IsFreeSpinsEnd");

            builder
                .From("Stop").MakeTransitionTo<ConditionalResponseTransition<TResponse>>("Jackpot", t => new ConditionalResponseTransition<TResponse>(t, ResponseHolder, jackpotCondition));

            // The Stop* transition types are reused here with Jackpot as their source. The last
            // exit is guarded by the "IsFreeSpinsEnd" condition instead.
            builder
                .From("Jackpot").MakeTransitionTo<StopToFreeSpin<TResponse>>("FreeSpin", t => new StopToFreeSpin<TResponse>(t, ResponseHolder))
                .MakeTransitionTo<StopToScatter<TResponse>>("Scatter", t => new StopToScatter<TResponse>(t, ResponseHolder))
                .MakeTransitionTo<StopToBonus<TResponse>>("Bonus", t => new StopToBonus<TResponse>(t, ResponseHolder))
                .MakeTransitionTo<StopToRegularSpin<TResponse>>("RegularSpin", t => new StopToRegularSpin<TResponse>(t, ResponseHolder))
                .MakeTransitionTo<StopToExtraWin<TResponse>>("ExtraWin", t => new StopToExtraWin<TResponse>(t, ResponseHolder, extraWinCondition, regularSpinCondition))
                .MakeTransitionTo<ConditionalResponseTransition<TResponse>>("EndOfFreeSpins", t => new ConditionalResponseTransition<TResponse>(t, ResponseHolder, isFreeSpinsEnd));
        }
    }
}
