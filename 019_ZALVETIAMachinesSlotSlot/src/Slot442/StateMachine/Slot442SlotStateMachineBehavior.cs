/*
 * Declares a turbo behaviour that requires the winlines and free-spins behaviours and changes the
 * state graph they share. Entering the Scatter state sends the response event. A single condition,
 * built from the previous and current responses, gates two moves: from EndOfFreeSpins to ExtraWin,
 * and from EndOfRespins to EndOfFreeSpins. The default Stop-to-ExtraWin transition is removed, and
 * the existing EndOfRespins transition is replaced by one built with this condition.
 */
using Evtero;
using ZALVETIA.Machines.Core;
using ReelsEngine.BaseGame.Config;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions.ExtraWin;
using ZALVETIA.Machines.Core.BaseGame.GenericStateMachine;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions.Infra;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Core.Conditions;
using System.Collections.Generic;
using ZALVETIA.Machines.Slot.RespinsSlot.Transitions;

namespace ZALVETIA.Machines.Slot.Slot.Slot442.StateMachine
{
    public class Slot442SlotStateMachineBehavior<TResponse> : StateMachineBehaviorBase<TResponse>
        where TResponse : SpinResponse

    {
        public override StateMachineBehavior BehaviorType => StateMachineBehavior.Turbo;

        public Slot442SlotStateMachineBehavior(ResponseHolder<TResponse> responseHolder) : base(responseHolder)
        {
        }

        protected override IEnumerable<StateMachineBehavior> GetRequiredBehavior()
        {
            yield return StateMachineBehavior.Winlines;
            yield return StateMachineBehavior.FreeSpins;
        }
        
        protected override void ConfigureStates(IStateMachineBehaviorBuilder builder, Evtero.Fsm.ExclusiveState stm)
        {
            builder.OnState("Scatter")
                .SubscribeOnEntered(() =>
                {
                    // The event is sent on every entry into Scatter, using the state machine
                    // passed into ConfigureStates.
                    SendResponseEvent(stm);
                });
        }

        protected override void ConfigureTransitions(IStateMachineBehaviorBuilder builder)
        {
            // True when a re-spin run has just finished on a spin with no free spins left, inside
            // a round that had free spins. Example: previous ReSpinCount 1, TotalReSpins 3,
            // FreeSpins empty; current ReSpinCount 0, FreeSpins empty, TotalFreeSpins 10 gives
            // true. A null previous response always gives false.
            var conditionForRespinInLastFreeSpinSpin = new ResponseFuncCondition<TResponse>((currentResponse, previousResponse) =>
            {
                return previousResponse != null
                       && previousResponse.ReSpinCount > 0
                       && currentResponse.ReSpinCount == 0
                       && previousResponse.TotalReSpins > 0
                       && previousResponse.FreeSpins.Count == 0
                       && currentResponse.FreeSpins.Count == 0
                       && currentResponse.TotalFreeSpins > 0;
            });

            // The same condition instance is shared with the EndOfRespins transition below, so
            // both moves fire under identical response states.
            builder.From("EndOfFreeSpins")
                .MakeTransitionTo<ConditionalResponseTransition<TResponse>>(
                    "ExtraWin",
                    t => new ConditionalResponseTransition<TResponse>(t, ResponseHolder, conditionForRespinInLastFreeSpinSpin));
            // With the direct Stop transition removed, the conditional EndOfFreeSpins transition
            // above is the route to ExtraWin configured here.
            builder.From("Stop")
                .RemoveTransitionTo<StopToExtraWin<TResponse>>("ExtraWin");
            // Those re-spins end the free spins.
            builder.From("EndOfRespins")
                .RemoveTransitionTo<EndRespinsToEndFreeSpin<TResponse>>("EndOfFreeSpins")
                .MakeTransitionTo("EndOfFreeSpins", t => new EndRespinsToEndFreeSpin<TResponse>(t, ResponseHolder, conditionForRespinInLastFreeSpinSpin));
        }
    }
}
