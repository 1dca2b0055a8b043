/*
 * Free-spin behavior for the Slot430 game state machine that depends on the game, respin and
 * re-spin decorator behaviors. It makes four states send the response event when entered. It adds
 * mini-game entry from InitGame and Stop, re-spins recovery on init, and routes out of the mini
 * game into free spins, end of free spins or re-spins. It also removes the extra-win step after
 * free spins end. Most conditions are looked up by name from the condition provider; one
 * end-of-free-spins check is built locally.
 */
using Evtero.Fsm;
using ZALVETIA.Machines.Core.BaseGame.GenericStateMachine;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions.ExtraWin;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions.Infra;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Core.ReelNetAPI;
using System.Collections.Generic;
using ZALVETIA.Machines.Slot.Slot.Slot390.Conditions;

namespace ZALVETIA.Machines.Slot.Slot.Slot430
{
    public class Slot430StateMachineBehavior<TResponse> : StateMachineBehaviorBase<TResponse> where TResponse : SpinResponse
    {
        private readonly IConditionProvider _conditionProvider;
        private readonly ICondition _startCondition;
        public override StateMachineBehavior BehaviorType => StateMachineBehavior.FreeSpin;

        public Slot430StateMachineBehavior(ResponseHolder<TResponse> responseHolder, IConditionProvider conditionProvider) : base(responseHolder)
        {
            _conditionProvider = conditionProvider;
            _startCondition = conditionProvider.GetCondition<ICondition>("OnStartCondition");
        }

        protected override IEnumerable<StateMachineBehavior> GetRequiredBehavior()
        {
            yield return StateMachineBehavior.Game;
            yield return StateMachineBehavior.Respin;
            yield return StateMachineBehavior.ReSpinDecorator;
        }

        protected override void ConfigureStates(IStateMachineBehaviorBuilder builder, ExclusiveState stm)
        {
            // Each hooked state calls the base SendResponseEvent with the exclusive state machine
            // on entry.
            builder
                .OnState("BeginFreeSpins")
                .SubscribeOnEntered(() => SendResponseEvent(stm));

            builder
                .OnState("Scatter")
                .SubscribeOnEntered(() => SendResponseEvent(stm));

            builder
                .OnState("EndOfFreeSpins")
                .SubscribeOnEntered(() => SendResponseEvent(stm));
  
            // Unlike the three states above, which are reached with OnState, the mini-game state
            // is added here with AddResponseState.
            builder
                .AddResponseState(Slot390Constants.MiniGame)
                .SubscribeOnEntered(() => SendResponseEvent(stm));
        }

        protected override void ConfigureTransitions(IStateMachineBehaviorBuilder builder)
        {
            var startFreeSpinsCondition = _conditionProvider.GetCondition<ICondition>("IsFreeSpinsStart");
            var isMiniGame = _conditionProvider.GetCondition<ICondition>(Slot390Constants.IsMiniGame);

            // True when the response holds no remaining free spins but some were awarded in total.
            // Example: Count 0 with TotalFreeSpins 10 gives true, while 0 with 0 gives false, so a
            // response without free spins never reaches EndOfFreeSpins.
            var endFsConditionFix = new ResponseFuncCondition<TResponse>(
                (c, p) => c.FreeSpins.Count == 0 && c.TotalFreeSpins > 0);

            var reSpinsRecoveryCondition = _conditionProvider.GetCondition<ICondition<TResponse, TResponse>>("IsReSpinsRecovery");
            var startRespinCondition = _conditionProvider.GetCondition<ICondition>("IsReSpinsStart");
            var reSpinsCondition = _conditionProvider.GetCondition<IResponseCondition<SpinResponse>>("IsReSpins");
            
            builder
                .From("ImmediatelyStop")
                .RefreshTransitionTo<ImmediatelyStopToStop<TResponse>>("Stop");

            // From InitGame the mini game is entered when IsMiniGame holds. Re-spins recovery is
            // entered when its condition holds for the response held in ResponseHolder.
            builder
                .From("InitGame")
                .MakeTransitionTo<ConditionalTransition>(Slot390Constants.MiniGame, t => new ConditionalTransition(t, isMiniGame))
                .MakeTransitionTo<ConditionalResponseTransition<TResponse>>("RespinsRecovery", t => new ConditionalResponseTransition<TResponse>(t, ResponseHolder, reSpinsRecoveryCondition));

            builder
                .From("Stop")
                .MakeTransitionTo<ConditionalTransition>(Slot390Constants.MiniGame, t => new ConditionalTransition(t, isMiniGame))
                .MakeTransitionTo<ConditionalTransition>("BeginFreeSpins", t => new ConditionalTransition(t, startFreeSpinsCondition));

            // Leaving the mini game, free spins begin on their start condition and StopToFreeSpin
            // goes on to FreeSpin. The locally built condition sends the machine to
            // EndOfFreeSpins.
            builder
                .From(Slot390Constants.MiniGame)
                .MakeTransitionTo<ConditionalTransition>("BeginFreeSpins", t => new ConditionalTransition(t, startFreeSpinsCondition))
                .MakeTransitionTo<StopToFreeSpin<TResponse>>("FreeSpin", t => new StopToFreeSpin<TResponse>(t, ResponseHolder))
                .MakeTransitionTo<ConditionalResponseTransition<TResponse>>("EndOfFreeSpins", t => new ConditionalResponseTransition<TResponse>(t, ResponseHolder, endFsConditionFix));

            // A second block from the mini-game state adds the route to BeginRespins when the
            // re-spins start condition holds.
            builder
                .From(Slot390Constants.MiniGame)
                .MakeTransitionTo<ConditionalTransition>("BeginRespins", t => new ConditionalTransition(t, startRespinCondition));

            // Takes away the EndOfFreeSpinExtraWinTransition toward ExtraWin, so this behavior
            // leaves EndOfFreeSpins without that step.
            builder
                .From("EndOfFreeSpins")
                .RemoveTransitionTo<EndOfFreeSpinExtraWinTransition<TResponse>>("ExtraWin");
        }
    }
}
