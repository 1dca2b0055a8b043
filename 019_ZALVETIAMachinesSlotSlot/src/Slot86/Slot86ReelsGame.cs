/*
 * Replaces the base game's free spin steps with this machine's own sequence. Each step is a
 * LazyAction around a lambda, so currentResponse and previousResponse are read when the step runs,
 * not when CreateFreeSpinAnimation is called. Entering free spins first plays the scatter
 * after-spin result. It then posts a ShowRunningElephants message through the event aggregator and
 * waits 2000 ms. If the previous response still had free spins, only the scatter part plays.
 */
using ZALVETIA.Machines.Slot.ReelsGames;
using ZALVETIA.Machines.Slot.SlotCommon;
using MinigameEngine.Infrastructure.Executor.CustomAction;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Ext.Utils;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.SlotBehavior.Actions;
using static ReelsEngine.EventArgs.ReSpins;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using System;
using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot86
{
    public class Slot86ReelsGame : ProgressiveBonusReelsGame
    {
        private readonly IEventAggregator _eventAggregator;

        public Slot86ReelsGame(IGameConfig gameConfig,
            int progressiveGameId,
            int maxReSpinsQuantity,
             Func<List<ProgressiveState>, bool> progressiveChecker,
            IEventAggregator eventAggregator
            )
            : base(gameConfig, progressiveGameId, maxReSpinsQuantity, progressiveChecker)
        {
            _eventAggregator = eventAggregator;
        }

        protected override void CreateFreeSpinAnimation()
        {
            GameLogic.NextProcessToFreeSpin.Action = new LazyAction(() =>
            {
                return _behaviorProvider.FreeSpinBehavior.AfterSpin(currentResponse.WinLines, currentResponse.ViewReels);
            });

            GameLogic.NextProcessToStartFreeSpin.Action = new LazyAction(() =>
            {
                // On the first spin previousResponse is null, so the null-conditional comparison
                // yields false and the full sequence, with the message and the pause, runs.
                if (previousResponse?.CurrentFreeSpins > 0)
                    return _behaviorProvider.ScatterBehavior.AfterSpin(currentResponse.WinLines, currentResponse.ViewReels);

                return new SequenceInterval(new List<AbstractIntervalAction>()
                {
                    _behaviorProvider.ScatterBehavior.AfterSpin(currentResponse.WinLines, currentResponse.ViewReels),
                    new FuncIntervalAction(() =>
                    {
                        // SendMessageAsync is not awaited here. The 2000 ms timed step below sets
                        // how long the sequence waits, not the handling of the message.
                        _eventAggregator.SendMessageAsync(new Slot86Events.ShowRunningElephants());
                    }, true),
                    new TimedIntervalAction(new EmptyIntervalAction(), 2000)
                });
            });

            GameLogic.FreeSpinToMakeRequest.Action = new LazyAction(()=>_behaviorProvider.FreeSpinBehavior.StartSpin());
        }
    }
}
