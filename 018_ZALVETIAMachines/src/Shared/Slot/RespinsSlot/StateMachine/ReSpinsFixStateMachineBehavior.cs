using System.Collections.Generic;
using Evtero.Fsm;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine;
using ZALVETIA.Machines.Core.BaseGame.GenericStateMachine;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Slot.RespinsSlot.Transitions;

namespace ZALVETIA.Machines.Shared.Slot.RespinsSlot.StateMachine
{
    /// <summary>
    /// Mends the re-spins' round where it meets free spins (a reading of the name: the reels engine's re-spins
    /// state machine has these routes, the core behaviour's free spins' states lack them): free spins that begin,
    /// resume or end on an answer that leaves re-spins to play go to the re-spins' recovery, which plays them.
    /// </summary>
    public class ReSpinsFixStateMachineBehavior<TResponse> : StateMachineBehaviorBase<TResponse>
        where TResponse : SpinResponse
    {
        public override StateMachineBehavior BehaviorType => StateMachineBehavior.ReSpinsFix;

        public ReSpinsFixStateMachineBehavior(ResponseHolder<TResponse> responseHolder)
            : base(responseHolder)
        {
        }

        protected override IEnumerable<StateMachineBehavior> GetRequiredBehavior()
        {
            yield return StateMachineBehavior.ReSpins;
        }

        protected override void ConfigureStates(IStateMachineBehaviorBuilder builder, ExclusiveState stm)
        {
        }

        protected override void ConfigureTransitions(IStateMachineBehaviorBuilder builder)
        {
            builder.From("BeginFreeSpins")
               .MakeTransitionTo("RespinsRecovery", t => new BeginFreeSpinToRespinRecovery<TResponse>(t, ResponseHolder));

            builder.From("FreeSpinRecovery")
               .MakeTransitionTo("RespinsRecovery", t => new FreeSpinRecoveryToRespinsRecovery<TResponse>(t, ResponseHolder));

            builder.From("EndOfFreeSpins")
               .MakeTransitionTo("RespinsRecovery", t => new EndFreeSpinToRespinRecovery<TResponse>(t, ResponseHolder));
        }
    }
}
