/*
 * Adds an ExtraWin state on top of the Regular flow and routes spins through it. Entering ExtraWin
 * sends a response event through the machine. Edges from EndOfFreeSpins, Stop, Bonus and
 * BonusRecovery lead into ExtraWin under a condition fetched from the condition provider. ExtraWin
 * leads out to Idle, Scatter, Bonus or RegularSpin by reusing transition classes that also serve
 * the Stop and EndOfFreeSpins states.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions.ExtraWin;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Core.ReelNetAPI;
using Evtero.Fsm;
using SpinResponse = ZALVETIA.Machines.Core.ReelNetAPI.SpinResponse;

namespace ZALVETIA.Machines.Core.BaseGame.GenericStateMachine
{
    public class ExtraWinStateMachineBehavior<TResponse> : StateMachineBehaviorBase<TResponse>
        where TResponse : SpinResponse
    {
        /// <summary>
        /// Source of the named extra-win condition, queried once per ConfigureTransitions call.
        /// </summary>
        private readonly IConditionProvider _conditionProvider;

        public override StateMachineBehavior BehaviorType => StateMachineBehavior.ExtraWin;

        public ExtraWinStateMachineBehavior(ResponseHolder<TResponse> responseHolder, IConditionProvider conditionProvider)
            : base(responseHolder)
        {
            _conditionProvider = conditionProvider;
        }

        /// <summary>
        /// Regular is required because every state linked here besides ExtraWin, such as Stop, Idle
        /// and Scatter, is registered by the Regular behavior.
        /// </summary>
        protected override IEnumerable<StateMachineBehavior> GetRequiredBehavior()
        {
            yield return StateMachineBehavior.Regular;
        }

        protected override void ConfigureStates(IStateMachineBehaviorBuilder builder, ExclusiveState stm)
        {
            builder.AddResponseState("ExtraWin")
               .SubscribeOnEntered(() => SendResponseEvent(stm));
        }

        protected override void ConfigureTransitions(IStateMachineBehaviorBuilder builder)
        {
            // The condition objects are built once per call. isFreeSpinCondition and
            // isReSpinCondition serve only to compose regularSpinCondition.
            var isFreeSpinCondition = new IsFreeSpins<TResponse>();

            var isReSpinCondition = new IsReSpins<TResponse>();
            var regularSpinCondition = new IsRegularSpin<TResponse>(isFreeSpinCondition, isReSpinCondition);

            // The provider is asked for the condition under the key "IsExtraWin". That one
            // instance is passed to every edge into ExtraWin below.
            var extraWinCondition = _conditionProvider.GetCondition<ICondition>("IsExtraWin");

            builder.From("EndOfFreeSpins")
               .MakeTransitionTo<EndOfFreeSpinExtraWinTransition<TResponse>>("ExtraWin",
                    t => new EndOfFreeSpinExtraWinTransition<TResponse>(t, ResponseHolder, extraWinCondition));

            // The Bonus and BonusRecovery edges further down reuse this same StopToExtraWin type
            // with the same two conditions, so all three entries are built identically.
            builder.From("Stop")
               .MakeTransitionTo<StopToExtraWin<TResponse>>("ExtraWin",
                    t => new StopToExtraWin<TResponse>(t, ResponseHolder, extraWinCondition, regularSpinCondition));

            // The Scatter edge uses BuildTransitionTo rather than MakeTransitionTo so that
            // TakeActionFromState("Stop") can be attached to it. Then() returns to the From chain
            // for the remaining edges.
            builder.From("ExtraWin")
               .MakeTransitionTo<EndFreeSpinToIdle<TResponse>>("Idle",
                    t => new EndFreeSpinToIdle<TResponse>(t, ResponseHolder))
               .BuildTransitionTo<StopToScatter<TResponse>>("Scatter",
                    t => new StopToScatter<TResponse>(t, ResponseHolder))
               .TakeActionFromState("Stop")
               .Then()
               .MakeTransitionTo<StopToBonus<TResponse>>("Bonus",
                    t => new StopToBonus<TResponse>(t, ResponseHolder))
               .MakeTransitionTo<StopToRegularSpin<TResponse>>("RegularSpin",
                    t => new StopToRegularSpin<TResponse>(t, ResponseHolder));

            builder.From("Bonus")
               .MakeTransitionTo<StopToExtraWin<TResponse>>("ExtraWin",
                    t => new StopToExtraWin<TResponse>(t, ResponseHolder, extraWinCondition, regularSpinCondition));

            builder.From("BonusRecovery")
               .MakeTransitionTo<StopToExtraWin<TResponse>>("ExtraWin",
                    t => new StopToExtraWin<TResponse>(t, ResponseHolder, extraWinCondition, regularSpinCondition));
        }
    }
}
