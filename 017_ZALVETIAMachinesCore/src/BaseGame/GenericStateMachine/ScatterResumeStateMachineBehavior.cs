/*
 * Attaches response sending to the existing "Scatter" state, so that once it is entered the
 * current SpinResponse is sent to the state machine as an event. As a Custom behavior it is exempt
 * from the duplicate check, needs only Regular, and adds no states or transitions.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine;
using ZALVETIA.Machines.Core.ReelNetAPI;
using Evtero.Fsm;

namespace ZALVETIA.Machines.Core.BaseGame.GenericStateMachine
{
    public class ScatterResumeStateMachineBehavior : StateMachineBehaviorBase<SpinResponse>
    {
        public override StateMachineBehavior BehaviorType => StateMachineBehavior.Custom;

        public ScatterResumeStateMachineBehavior(ResponseHolder<SpinResponse> responseHolder) : base(responseHolder)
        {
        }

        protected override IEnumerable<StateMachineBehavior> GetRequiredBehavior()
        {
            yield return StateMachineBehavior.Regular;
        }

        protected override void ConfigureStates(IStateMachineBehaviorBuilder builder, ExclusiveState stm)
        {
            // OnState throws if no earlier behavior has added "Scatter".
            builder.OnState("Scatter")
                .SubscribeOnEntered(() => SendResponseEvent(stm));
        }

        protected override void ConfigureTransitions(IStateMachineBehaviorBuilder builder)
        {
        }
    }
}
