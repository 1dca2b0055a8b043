/*
 * Adds slot-specific state-machine behaviour on top of the Base and ToBeContinued behaviours.
 * Entering the Scatter or BeginFreeSpins state sends the current response event. One extra
 * transition leads from EndOfFreeSpins to ExtraWin when a respin sequence ended on the last free
 * spin.
 */
using System.Collections.Generic; 
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine; 
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions.Infra; 
using ZALVETIA.Machines.Core.BaseGame.GenericStateMachine; 
using ZALVETIA.Machines.Core.Conditions; 
using ZALVETIA.Machines.Core.ReelNetAPI; 
using ZALVETIA.Machines.Slot.Slot.Slot451.Model; 
using Evtero.Fsm; 
 
namespace ZALVETIA.Machines.Slot.Slot.Slot451.StateMachine 
{ 
    public class Slot451SlotStateMachineBehavior<TResponse> : StateMachineBehaviorBase<TResponse> 
        where TResponse : SpinResponse 
    { 
        public override StateMachineBehavior BehaviorType => StateMachineBehavior.Slot451; 
 
        public Slot451SlotStateMachineBehavior(ResponseHolder<TResponse> responseHolder) : base(responseHolder) 
        { 
        } 
 
        protected override IEnumerable<StateMachineBehavior> GetRequiredBehavior() 
        { 
            // These behaviours are listed as required alongside this one.
            yield return StateMachineBehavior.Base; 
            yield return StateMachineBehavior.ToBeContinued; 
        } 
 
        protected override void ConfigureStates(IStateMachineBehaviorBuilder builder, ExclusiveState stm) 
        { 
            builder.OnState(Slot451SlotState.Scatter.ToString()) 
                .SubscribeOnEntered(() => 
                { 
                    // Both states forward the response the same way on entry.
                    SendResponseEvent(stm); 
                }); 
            builder.OnState(Slot451SlotState.BeginFreeSpins.ToString()) 
                .SubscribeOnEntered(() => 
                { 
                    SendResponseEvent(stm); 
                }); 
        } 
 
        protected override void ConfigureTransitions(IStateMachineBehaviorBuilder builder) 
        { 
            // Requires p to be non-null with respins left, c to have none, no free spins remaining
            // in either, and c to report total free spins. Example: p with ReSpinCount 1,
            // TotalReSpins 1 and empty FreeSpins, and c with ReSpinCount 0, empty FreeSpins and
            // TotalFreeSpins 10, gives true; a null p gives false.
            var conditionForRespinInLastFreeSpinSpin = new ResponseFuncCondition<TResponse>((c, p) => 
                p != null 
                && p.ReSpinCount > 0 
                && c.ReSpinCount == 0  
                && p.TotalReSpins > 0 
                && p.FreeSpins.Count == 0 
                && c.FreeSpins.Count == 0 
                && c.TotalFreeSpins > 0 
            );

            // The ExtraWin transition is taken only when the condition above holds for the held
            // response.
            builder
                .From(Slot451SlotState.EndOfFreeSpins.ToString())
                .MakeTransitionTo<ConditionalResponseTransition<TResponse>>(Slot451SlotState.ExtraWin.ToString(),
                    t => new ConditionalResponseTransition<TResponse>(t, ResponseHolder, 
                        conditionForRespinInLastFreeSpinSpin));

        }
    } 
} 
