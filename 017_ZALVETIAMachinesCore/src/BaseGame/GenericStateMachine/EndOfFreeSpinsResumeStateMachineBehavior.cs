/*
 * Hooks the EndOfFreeSpins state of the Regular flow so that entering it sends a response event
 * through the machine, as ExtraWinStateMachineBehavior does for ExtraWin. It works on SpinResponse
 * only, adds no states and configures no transitions.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine;
using ZALVETIA.Machines.Core.ReelNetAPI;
using Evtero.Fsm;

namespace ZALVETIA.Machines.Core.BaseGame.GenericStateMachine
{
    public class EndOfFreeSpinsResumeStateMachineBehavior : StateMachineBehaviorBase<SpinResponse>
    {
        public override StateMachineBehavior BehaviorType => StateMachineBehavior.Custom;

        public EndOfFreeSpinsResumeStateMachineBehavior(ResponseHolder<SpinResponse> responseHolder)
            : base(responseHolder)
        {
        }

        /// <summary>
        /// Regular is required because EndOfFreeSpins is registered by the Regular behavior.
        /// </summary>
        protected override IEnumerable<StateMachineBehavior> GetRequiredBehavior()
        {
            yield return StateMachineBehavior.Regular;
        }

        protected override void ConfigureStates(IStateMachineBehaviorBuilder builder, ExclusiveState stm)
        {
            builder.OnState("EndOfFreeSpins")
               .SubscribeOnEntered(() => SendResponseEvent(stm));
        }

        protected override void ConfigureTransitions(IStateMachineBehaviorBuilder builder)
        {
        }
    }
}
