using System;
using System.Collections.Generic;
using System.Linq;
using Evtero.Actions;
using Evtero.Actions.Interval;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.Config;
using ZALVETIA.Machines.Slot.Common.Infra;

namespace ZALVETIA.Machines.Slot.MultiEngine
{
    /// <summary>
    /// The actions of a multi-engine slot made of each active engine's own (an engine the slot does not play now
    /// gets none; with none active, an empty action): all at once, one after another, and each engine's spin config.
    /// </summary>
    public static class MultiEngineUtils
    {
        public static AbstractIntervalAction CreateAllEnginesParallelAction(this IReadOnlyList<ReelEngine> engines,
            Func<int, AbstractIntervalAction> singleEngineFunc)
        {
            var actions = ActiveEnginesActions(engines, singleEngineFunc);
            return actions.Count > 0 ? new ParallelInterval(actions) : new EmptyIntervalAction(0);
        }

        /// <summary>All at once, each engine's action starting that many milliseconds after the one before.</summary>
        public static AbstractIntervalAction CreateAllEnginesParallelActionWithDelay(this IReadOnlyList<ReelEngine> engines,
            Func<int, AbstractIntervalAction> singleEngineFunc, int delayPerEngine = 0)
        {
            var order = 0;
            return engines.CreateAllEnginesParallelAction(i =>
                new SequenceInterval(ActionPlans.Delay(delayPerEngine * order++), singleEngineFunc(i)));
        }

        /// <summary>One engine's stop after another, so that an engine's anticipation follows the ones before it.</summary>
        public static AbstractIntervalAction CreateAnticipationAllEnginesSeriesAction(this IReadOnlyList<ReelEngine> engines,
            IReadOnlyList<IGameConfig> gameConfigs, Func<int, AbstractIntervalAction> singleEngineFunc)
        {
            var actions = ActiveEnginesActions(engines, singleEngineFunc);
            return actions.Count > 0 ? new SeriesAction(actions) : new EmptyIntervalAction(0);
        }

        public static AbstractIntervalAction CreateActicipationAllEnginesSeriesAction(this IReadOnlyList<ReelEngine> engines,
            IReadOnlyList<IGameConfig> gameConfigs, Func<int, AbstractIntervalAction> singleEngineFunc)
        {
            return engines.CreateAnticipationAllEnginesSeriesAction(gameConfigs, singleEngineFunc);
        }

        /// <summary>Every engine's stop at once, each with its own anticipation.</summary>
        public static AbstractIntervalAction CreateActicipationAllEnginesParallelAction(this IReadOnlyList<ReelEngine> engines,
            IReadOnlyList<IGameConfig> gameConfigs, Func<int, AbstractIntervalAction> singleEngineFunc)
        {
            return engines.CreateAllEnginesParallelAction(singleEngineFunc);
        }

        /// <summary>The engine's free spins' config while the slot plays free spins, else its regular spins'.</summary>
        public static ISpinConfig GetSpinConfig(this ISlotStateProvider slotState, IGameConfig gameConfig)
        {
            return slotState != null && slotState.IsFreespins ? gameConfig.FreeSpinConfig : gameConfig.RegularSpinConfig;
        }

        /// <summary>Whether the engine is the last that the slot plays now (the one whose stop ends the slot's).</summary>
        public static bool IsLastRotationEngine(IReadOnlyList<ReelEngine> engines, int engineIndex)
        {
            for (var i = engines.Count - 1; i >= 0; i--)
            {
                if (engines[i].Active)
                    return i == engineIndex;
            }
            return false;
        }

        private static List<AbstractIntervalAction> ActiveEnginesActions(IReadOnlyList<ReelEngine> engines,
            Func<int, AbstractIntervalAction> singleEngineFunc)
        {
            return Enumerable.Range(0, engines.Count).Where(i => engines[i].Active).Select(singleEngineFunc).ToList();
        }
    }
}
