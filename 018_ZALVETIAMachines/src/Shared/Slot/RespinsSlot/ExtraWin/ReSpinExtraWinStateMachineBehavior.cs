using System.Collections.Generic;
using Evtero.Fsm;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions.ExtraWin;
using ZALVETIA.Machines.Core.BaseGame.GenericStateMachine;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Slot.RespinsSlot.Transitions;

namespace ZALVETIA.Machines.Shared.Slot.RespinsSlot.ExtraWin
{
    /// <summary>
    /// The extra win of a machine with re-spins: the extra win's state and routes (as the core's extra win
    /// behaviour gives them), and a spin that begins re-spins with an extra win shows it first
    /// (StopToBeginReSpinsExtraWin), then goes from the extra win into the re-spins' begin as the stop would have.
    /// </summary>
    public class ReSpinExtraWinStateMachineBehavior<TResponse> : ExtraWinStateMachineBehavior<TResponse>
        where TResponse : SpinResponse
    {
        private readonly IConditionProvider _conditionProvider;

        public override StateMachineBehavior BehaviorType => StateMachineBehavior.ReSpinsExtraWin;

        public ReSpinExtraWinStateMachineBehavior(ResponseHolder<TResponse> responseHolder, IConditionProvider conditionProvider)
            : base(responseHolder, conditionProvider)
        {
            _conditionProvider = conditionProvider;
        }

        protected override IEnumerable<StateMachineBehavior> GetRequiredBehavior()
        {
            yield return StateMachineBehavior.Regular;
            yield return StateMachineBehavior.ReSpins;
        }

        protected override void ConfigureTransitions(IStateMachineBehaviorBuilder builder)
        {
            base.ConfigureTransitions(builder);
            var extraWinCondition = _conditionProvider.GetCondition<ICondition>("IsExtraWin");
            // The spin that begins re-spins, as the re-spins' begin reads it.
            var reSpinsStartCondition = new ResponseFuncCondition<TResponse>(
                (current, previous) => current.ReSpinCount > 0 && (previous == null || previous.ReSpinCount == 0));

            builder.From("Stop")
               .MakeTransitionTo("ExtraWin", t => new StopToBeginReSpinsExtraWin<TResponse>(t, ResponseHolder, extraWinCondition, reSpinsStartCondition));

            builder.From("ExtraWin")
               .MakeTransitionTo("BeginRespins", t => new StopToBeginRespins<TResponse>(t, ResponseHolder));
        }
    }
}
