using System.Collections.Generic;
using Evtero.Fsm;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine;
using ZALVETIA.Machines.Core.BaseGame.GenericStateMachine;
using ZALVETIA.Machines.Core.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.Slot.Slot369.StateMachine
{
    /// <summary>
    /// 369's free spins begun and none played as the machine starts (the start's free spins all left): entering BeginFreeSpins
    /// reports the start's response, so they go on to FreeSpin, as its scatter's and end of free spins' resume behaviours do (it
    /// shows no popup of its own there); adds no states or transitions.
    /// </summary>
    public class Slot369BeginFreeSpinsResumeBehavior : StateMachineBehaviorBase<SpinResponse>
    {
        public Slot369BeginFreeSpinsResumeBehavior(ResponseHolder<SpinResponse> responseHolder) : base(responseHolder)
        {
        }

        public override StateMachineBehavior BehaviorType => StateMachineBehavior.Custom;

        protected override IEnumerable<StateMachineBehavior> GetRequiredBehavior()
        {
            yield return StateMachineBehavior.Regular;
        }

        protected override void ConfigureStates(IStateMachineBehaviorBuilder builder, ExclusiveState stm)
        {
            builder.OnState("BeginFreeSpins")
                .SubscribeOnEntered(() => SendResponseEvent(stm));
        }

        protected override void ConfigureTransitions(IStateMachineBehaviorBuilder builder)
        {
        }
    }
}
