/*
 * Adds Slot417 rules to the state machine on top of the LineGame, Bonus and Regular behaviours it
 * requires, and reports MajorGamble as its behaviour type. Entering the Scatter state sends the
 * response event. Transitions are added from InitGame to RespinsRecovery, from EndOfFreeSpins to
 * ExtraWin, from Stop to Scatter and from Scatter to BeginRespins. The two Stop-to-ExtraWin
 * transitions are removed and added again with extra conditions. All named conditions come from
 * the injected condition provider.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot417.StateMachine
{
    using System.Collections.Generic;
    using ZALVETIA.Machines.Core.BaseGame.GameStateMachine;
    using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions;
    using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions.ExtraWin;
    using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions.Infra;
    using ZALVETIA.Machines.Core.BaseGame.GenericStateMachine;
    using ZALVETIA.Machines.Core.Conditions;
    using ZALVETIA.Machines.Core.ReelNetAPI;
    using ZALVETIA.Machines.Slot.RespinsSlot.Transitions;
    using ZALVETIA.Machines.Slot.Slot.Slot417.StateMachine.Transitions;

    public class Slot417SlotStateMachineBehavior<TResponse> : StateMachineBehaviorBase<TResponse> where TResponse : SpinResponse
    {
        private readonly IConditionProvider _conditionProvider;

        public override StateMachineBehavior BehaviorType => StateMachineBehavior.MajorGamble;

        public Slot417SlotStateMachineBehavior(ResponseHolder<TResponse> responseHolder, IConditionProvider conditionProvider)
            : base(responseHolder) =>
            _conditionProvider = conditionProvider;

        protected override IEnumerable<StateMachineBehavior> GetRequiredBehavior()
        {
            yield return StateMachineBehavior.LineGame;
            yield return StateMachineBehavior.Bonus;
            yield return StateMachineBehavior.Regular;
        }

        protected override void ConfigureStates(IStateMachineBehaviorBuilder builder, Evtero.Fsm.ExclusiveState stm)
        {
            builder
                .OnState("Scatter")
                .SubscribeOnEntered(() => SendResponseEvent(stm));
        }

        protected override void ConfigureTransitions(IStateMachineBehaviorBuilder builder)
        {
            // This condition gates InitGame to RespinsRecovery, and unlike the conditions below it
            // is typed over the current and previous response.
            var reSpinsRecoveryCondition = _conditionProvider.GetCondition<ICondition<TResponse, TResponse>>("IsReSpinsRecovery");
            // This is true only when the previous response had ReSpinCount and TotalReSpins above
            // 0, the current one has ReSpinCount 0, neither has free spins left, and the current
            // TotalFreeSpins is above 0. For example, a previous response at 1 of 3 re-spins and a
            // current one at 0 re-spins with 10 total free spins and none left gives true. A null
            // previous response gives false.
            var conditionForRespinInLastFreeSpinSpin = new ResponseFuncCondition<TResponse>(
                (c, p) => p is not null &&
                          p.ReSpinCount > 0 &&
                          c.ReSpinCount == 0 &&
                          p.TotalReSpins > 0 &&
                          p.FreeSpins.Count == 0 &&
                          c.FreeSpins.Count == 0 &&
                          c.TotalFreeSpins > 0);

            // These four conditions are read inside the Stop transition lambdas, so they are
            // checked when a transition is evaluated, not when it is built.
            var isRespinStart = _conditionProvider.GetCondition<ICondition>("IsReSpinsStart");
            var extraWinCondition = _conditionProvider.GetCondition<ICondition>("IsExtraWin");
            var isRegularSpin = _conditionProvider.GetCondition<ICondition>("IsRegularSpins");
            var isAnyJackpotWon = _conditionProvider.GetCondition<ICondition>("IsAnyJackpotWon");

            // Under Stop, the existing StopToExtraWin and StopToBeginReSpinsExtraWin transitions
            // to ExtraWin are removed and then added again. Besides IsExtraWin, each re-added
            // transition also needs IsAnyJackpotWon to be unsatisfied, plus IsRegularSpins or
            // IsReSpinsStart respectively. Their lambdas ignore the response arguments.
            builder
                .From("InitGame")
                .MakeTransitionTo<ConditionalResponseTransition<TResponse>>("RespinsRecovery", t => new ConditionalResponseTransition<TResponse>(t, ResponseHolder, reSpinsRecoveryCondition))
                .From("EndOfFreeSpins")
                .MakeTransitionTo<ConditionalResponseTransition<TResponse>>("ExtraWin", t => new ConditionalResponseTransition<TResponse>(t, ResponseHolder, conditionForRespinInLastFreeSpinSpin))
                .From("Stop")
                .RemoveTransitionTo<StopToExtraWin<TResponse>>("ExtraWin")
                .RemoveTransitionTo<StopToBeginReSpinsExtraWin<TResponse>>("ExtraWin")
                .MakeTransitionTo<StopFreeSpinToScatterAndRespins<TResponse>>("Scatter", t => new StopFreeSpinToScatterAndRespins<TResponse>(t, ResponseHolder))
                .MakeTransitionTo<StopToExtraWin<TResponse>>("ExtraWin", t => new StopToExtraWin<TResponse>(
                    t,
                    ResponseHolder,
                    extraWinCondition,
                    new ResponseFuncCondition<SpinResponse>((response, spinResponse) => isRegularSpin.IsSatisfied() && !isAnyJackpotWon.IsSatisfied())))
                .MakeTransitionTo<StopToBeginReSpinsExtraWin<TResponse>>("ExtraWin", t => new StopToBeginReSpinsExtraWin<TResponse>(
                    t,
                    ResponseHolder,
                    extraWinCondition,
                    new ResponseFuncCondition<SpinResponse>((response, spinResponse) => isRespinStart.IsSatisfied() && !isAnyJackpotWon.IsSatisfied())))
                .From("Scatter")
                .MakeTransitionTo<ScatterToBeginRespins<TResponse>>("BeginRespins", t => new ScatterToBeginRespins<TResponse>(t, ResponseHolder));
        }
    }
}
