/*
 * Static helpers shared by the wild animation, the enumerator and the response providers: per-reel
 * delay actions and random ordinary icons.
 */
using System;
using System.Linq;
using Evtero.Actions.Interval;
using ReelsEngine.BaseGame;
using ZALVETIA.Machines.Slot.Actions;

namespace ZALVETIA.Machines.Slot.Slot.Slot90
{
    class MermaidFantasyUtils
    {
        private static readonly WaitAction[] _wildDelayActions = new WaitAction[3];
        private static readonly Random _random = new Random();

        /// <summary>
        /// Must run before the delay methods, which index into the array. The actions start
        /// skipped.
        /// </summary>
        public static void Init()
        {
            for (int i = 0; i < _wildDelayActions.Length; i++)
            {
                _wildDelayActions[i] = new WaitAction {Skip = true};
            }
        }

        /// <summary>
        /// Short reels get an empty action. Reels 3 to 5 get the waits at 0 to 2, which DelayReel
        /// toggles for short reels 0 to 2, so wilds on reel 0 hold reel 3.
        /// </summary>
        public static AbstractIntervalAction GetReelWildsDelay(int reelIndex)
        {
            if (!MermaidFantasyConstats.SHORT_REELS.Contains(reelIndex))
                return _wildDelayActions[reelIndex - MermaidFantasyConstats.SHORT_REELS.Length];
            return new EmptyIntervalAction();
        }

        public static void DelayReel(int reelIndex, bool enable)
        {
            _wildDelayActions[reelIndex].Skip = !enable;
        }

        public static int GetRandomIndex()
        {
            // The upper bound is exclusive, so the result is 6 to 14 inclusive.
            return _random.Next(MermaidFantasyConstats.ORDINARY_ICONS.First(), MermaidFantasyConstats.ORDINARY_ICONS.Last() + 1);
        }
    }
}
