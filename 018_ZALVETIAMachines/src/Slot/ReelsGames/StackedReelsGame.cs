/*
 * Inserts a wait before the idle entry action and before the free-spin and autospin transition
 * actions. The wait lasts the configured delay when the current response has SuperStacks and zero
 * otherwise. Each override runs its base Create*Animation first, so the actions built there are
 * the ones that get wrapped.
 */
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.BaseGame.SlotBehavior.Actions;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Components;

namespace ZALVETIA.Machines.Slot.ReelsGames
{
    public class StackedReelsGame : BaseReelsGame
    {
        private readonly int _winAnimDelay;

        public StackedReelsGame(IGameConfig gameConfig, int winAnimDelay) : base(gameConfig, 0)
        {
            _winAnimDelay = winAnimDelay;
        }

        protected override void CreateRegularSpinAnimation()
        {
            base.CreateRegularSpinAnimation();

            GameLogic.Idle.EnterAction = GetActionWithDelay(GameLogic.Idle.EnterAction);
        }

        protected override void CreateFreeSpinAnimation()
        {
            base.CreateFreeSpinAnimation();

            var nextProcessToFreeSpin = GameLogic.NextProcessToFreeSpin;
            nextProcessToFreeSpin.Action = GetActionWithDelay(nextProcessToFreeSpin.Action);

            var nextProcessToStartFreeSpin = GameLogic.NextProcessToStartFreeSpin;
            nextProcessToStartFreeSpin.Action = GetActionWithDelay(nextProcessToStartFreeSpin.Action);
        }

        protected override void CreateAutoSpinAnimation()
        {
            base.CreateAutoSpinAnimation();

            var regularSpinsToAutoSpins = GameLogic.RegularSpinsToAutoSpins;
            regularSpinsToAutoSpins.Action = GetActionWithDelay(regularSpinsToAutoSpins.Action);
        }

        AbstractIntervalAction GetActionWithDelay(AbstractIntervalAction action)
        {
            // The wait is built inside a lambda, so SuperStacks is read when the action is built
            // at run time, not when it is wrapped. For example, a delay of 800 gives an 800 ms
            // wait when SuperStacks is set and a 0 ms wait when it is not.
            var wait = new LazyAction(() => new EmptyIntervalAction(0)
            {
                DurationInMilliseconds = currentResponse.SuperStacks != null ? _winAnimDelay: 0
            });

            return new SequenceInterval(wait, action);
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // Clears the wrapped idle action after the base dispose. The null-conditional check
            // skips this when GameLogic or Idle is null.
            if (!(GameLogic?.Idle is null))
                GameLogic.Idle.EnterAction = null;
        }
    }
}
