/*
 * Regular-spin line animation that plays the big-video action once before the normal line
 * presentation. Its build runs a one-time sequence (big video, win sound around an all-lines
 * blink, then each non-special line with sound). After that comes a repeating loop of the same
 * blink followed by each line without sound. Spins with no lines, or with a single bonus or
 * scatter line, give an empty action.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Slot.Actions.Lines;
using ZALVETIA.Machines.Slot.Actions.Sounds;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Ext.Actions;
using ReelsEngine;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.Lines;
using ReelsEngine.ReelsSceneObjects;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.BigVideoActions.Lines
{
    internal class RegularSpinLineActionWithBigIcon : RegularSpinLineAction
    {
        /// <summary>
        /// Public and readonly; it is added unchanged to the one-time list returned by
        /// GetOneTimeActions.
        /// </summary>
        public readonly AbstractIntervalAction BigVideoAction;

        public RegularSpinLineActionWithBigIcon(ReelEngine engine, List<List<int>> viewReels, IEnumerable<Line> winLines, ILineModel lineModel, IReelsLinesObject lineRenderer, ISpinConfig config, string animation, List<int> wildIndexes, List<int> bonusIndexes, List<int> scatterIndexes, ISoundPlayerWrapper sound, AbstractIntervalAction bigVideoAction) : base(engine, viewReels, winLines, lineModel, lineRenderer, config, animation, wildIndexes, bonusIndexes, scatterIndexes, sound)
        {
            BigVideoAction = bigVideoAction;
        }

        protected override AbstractIntervalAction Build()
        {
            // && binds tighter than ||, so this means no lines, or exactly one line that is bonus
            // or scatter; two lines that are both bonus or scatter still pass.
            if (WinLines.Length == 0 ||
                WinLines.Length == 1 && IsBonusOrScatterWinLine(WinLines[0]))
            {
                // A zero-length empty action keeps the sequence valid while showing nothing.
                return new EmptyIntervalAction(0);
            }

            // The same blink instance is put in both the one-time list and the loop list.
            AbstractIntervalAction allLineBlinkAction = AllLineBlinkAction(true);

            List<AbstractIntervalAction> firstTask = GetOneTimeActions(allLineBlinkAction);

            List<AbstractIntervalAction> loopTask = new List<AbstractIntervalAction>() { allLineBlinkAction };

            // Example: lines [bonus, A, B] give a first pass of big video, play sound, blink, stop
            // sound, A with sound, B with sound, then a loop of blink, A, B without sound.
            foreach (Line winLine in WinLines.Where(line => !IsBonusOrScatterWinLine(line)))
            {
                firstTask.Add(GetSingleLineWithSoundAction(winLine));
                loopTask.Add(GetSingleLineWithoutSoundAction(winLine));
            }

            // Both parts are skippable series; the loop is a RepeatInterval whose count argument
            // is 0.
            return new SeriesAction(
                new SkippableSeriesAction(firstTask),
                new RepeatInterval(new SkippableSeriesAction(loopTask), 0));
        }

        /// <summary>
        /// Subclasses may change the opening steps; the returned list must be new and mutable,
        /// because Build adds the per-line actions to it.
        /// </summary>
        protected virtual List<AbstractIntervalAction> GetOneTimeActions(AbstractIntervalAction allLineBlinkAction)
        {
            return new List<AbstractIntervalAction>
            {
                BigVideoAction,
                new PlaySoundAction(WinSound),
                allLineBlinkAction,
                new StopSoundAction(WinSound)
            };
        }
    }
}
