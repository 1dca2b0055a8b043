using System.Collections.Generic;
using Evtero.Fsm;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions.Infra;
using ZALVETIA.Machines.Core.BaseGame.GenericStateMachine;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Core.ReelNetAPI;

namespace ZALVETIA.Machines.Shared.Slot.Components.MiniGame
{
    /// <summary>
    /// The mini game's state (451's mini game module binds its workers to Stop -> MiniGame and
    /// InitGame -> MiniGame): entered after a stop whose answer leads to the mini game ("IsBonusGame") or on a start
    /// that resumes one ("IsBonusGameRecovery"); its workers push the mini game's answer, and the flow goes on from it
    /// along the paths that lead out of Stop (as the jackpot's state does), its free spins through their begin.
    /// </summary>
    public class MiniGameStateMachineBehavior<TResponse> : StateMachineBehaviorBase<TResponse>
        where TResponse : SpinResponse
    {
        private readonly IConditionProvider _conditionProvider;

        public override StateMachineBehavior BehaviorType => StateMachineBehavior.MiniGame;

        public MiniGameStateMachineBehavior(ResponseHolder<TResponse> responseHolder, IConditionProvider conditionProvider)
            : base(responseHolder)
        {
            _conditionProvider = conditionProvider;
        }

        protected override IEnumerable<StateMachineBehavior> GetRequiredBehavior()
        {
            yield return StateMachineBehavior.Regular;
        }

        protected override void ConfigureStates(IStateMachineBehaviorBuilder builder, ExclusiveState stm)
        {
            builder.AddResponseState("MiniGame")
                .SubscribeOnEntered(() => SendResponseEvent(stm));
        }

        protected override void ConfigureTransitions(IStateMachineBehaviorBuilder builder)
        {
            var isMiniGame = _conditionProvider.GetCondition<ICondition>(ConditionConstants.IsBonusGame);
            var isMiniGameRecovery = _conditionProvider.GetCondition<ICondition>(ConditionConstants.IsBonusGameRecovery);
            var isFreeSpinsStart = _conditionProvider.GetCondition<ICondition>("IsFreeSpinsStart");

            builder.From("Stop").MakeTransitionTo<ConditionalTransition>("MiniGame", t => new ConditionalTransition(t, isMiniGame));
            builder.From("InitGame").MakeTransitionTo<ConditionalTransition>("MiniGame", t => new ConditionalTransition(t, isMiniGameRecovery));

            builder
                .From("MiniGame").MakeTransitionTo<StopToEndFreeSpin<TResponse>>("EndOfFreeSpins", t => new StopToEndFreeSpin<TResponse>(t, ResponseHolder))
                .MakeTransitionTo<StopToBonus<TResponse>>("Bonus", t => new StopToBonus<TResponse>(t, ResponseHolder))
                .MakeTransitionTo<StopToFreeSpin<TResponse>>("FreeSpin", t => new StopToFreeSpin<TResponse>(t, ResponseHolder))
                .MakeTransitionTo<StopToRegularSpin<TResponse>>("RegularSpin", t => new StopToRegularSpin<TResponse>(t, ResponseHolder))
                .MakeTransitionTo<StopToScatter<TResponse>>("Scatter", t => new StopToScatter<TResponse>(t, ResponseHolder))
                // Free spins the mini game gives begin (as 430's mini game leaves: on IsFreeSpinsStart), over the scatter its answer also
                // tells (the last matching transition fires).
                .MakeTransitionTo<ConditionalTransition>("BeginFreeSpins", t => new ConditionalTransition(t, isFreeSpinsStart));
        }
    }
}
