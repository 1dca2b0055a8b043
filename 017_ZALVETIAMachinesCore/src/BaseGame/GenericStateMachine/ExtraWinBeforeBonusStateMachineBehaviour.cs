/*
 * Adjusts the Stop-to-ExtraWin edge for games that have both an extra win and a bonus game. It
 * adds no states and makes one RefreshTransitionTo call on that edge, naming StopToExtraWin as the
 * transition type. Unlike the MakeTransitionTo calls in the other behaviors, it passes no factory.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions.ExtraWin;
using ZALVETIA.Machines.Core.ReelNetAPI;
using Evtero.Fsm;
using SpinResponse = ZALVETIA.Machines.Core.ReelNetAPI.SpinResponse;

namespace ZALVETIA.Machines.Core.BaseGame.GenericStateMachine
{
    public class ExtraWinBeforeBonusStateMachineBehaviour<TResponse> : StateMachineBehaviorBase<TResponse>
        where TResponse : SpinResponse
    {
        public ExtraWinBeforeBonusStateMachineBehaviour(ResponseHolder<TResponse> responseHolder)
            : base(responseHolder)
        {
        }

        public override StateMachineBehavior BehaviorType => StateMachineBehavior.Custom;

        protected override IEnumerable<StateMachineBehavior> GetRequiredBehavior()
        {
            // Both behaviors are needed, and ExtraWin supplies the ExtraWin state and the
            // Stop-to-ExtraWin edge being refreshed.
            yield return StateMachineBehavior.ExtraWin;
            yield return StateMachineBehavior.BonusGame;
        }

        protected override void ConfigureStates(IStateMachineBehaviorBuilder builder, ExclusiveState stm)
        {
        }

        protected override void ConfigureTransitions(IStateMachineBehaviorBuilder builder)
        {
            // The target name must match the ExtraWin state registered by
            // ExtraWinStateMachineBehavior.
            builder.From("Stop")
               .RefreshTransitionTo<StopToExtraWin<ReelNetAPI.SpinResponse>>("ExtraWin");
        }
    }
}
