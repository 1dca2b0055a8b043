/*
 * Builds the after-spin animation for a Slot414 spin that holds a scatter, keeping scatter lines
 * apart from ordinary win lines. Build queues, in order, either a spin-sound stop or a blink of
 * every ordinary win cell wrapped in the win sound, then a scatter blink when one is present, then
 * a clear of the drawn lines. Only ordinary lines feed GetColoringLines and GetAnimationData.
 * GetScatterLine picks out a scatter line for the base class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Core;
using ZALVETIA.Machines.Core.BaseGame;
using ReelsEngine.BaseGame.Config;
using ZALVETIA.Machines.Core.Lines;
using ZALVETIA.Machines.Core.ReelNetAPI.Model;
using ZALVETIA.Machines.Core.ReelsSceneObjects;
using ZALVETIA.Machines.Slot.Actions.Lines;
using ZALVETIA.Machines.Slot.Actions.NoWinLines;
using ZALVETIA.Machines.Slot.Actions.Sounds;
using ZALVETIA.Machines.Slot.Slot.Slot354.WinLines;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Scene.V3;
using ReelsEngine.V2ToV3Migration;
using Slots.Common.Utils;
using Line = ReelsEngine.BaseGame.ReelNetAPI.Line;
using ColoringLine = ReelsEngine.Lines.ColoringLine;

namespace ZALVETIA.Machines.Slot.Slot.Slot414.Actions
{
    internal class Slot414ScatterNoWinLineAction : Slot354ScatterNoWinLineAction
    {
        public Slot414ScatterNoWinLineAction(IReelEngine engine, List<List<int>> viewReels, IEnumerable<Line> winLines,
            ILineModel lineModel, IReelsLinesObject lineRenderer, ISpinConfig config, string animation,
            SoundPlayerNode winLinesSound, SoundPlayerNode spinSound, IEnumerable<int> scatterIcons)
            : base(engine, viewReels, winLines, lineModel, lineRenderer, config, animation, winLinesSound, spinSound,
                scatterIcons)
        {
        }

        protected override IEnumerable<ColoringLine> GetColoringLines()
        {
            // Scatter lines are filtered out before coloring, so only ordinary lines are drawn.
            return WinLines
                .Where(p => !p.IsScatter)
                .GetColoringLines(ViewReels, Engine, LineModel);
        }

        protected override AbstractIntervalAction Build()
        {
            // With no win lines at all, a zero-length action is returned and no sound is stopped
            // or played.
            if (WinLines.Length == 0)
            {
                return new EmptyIntervalAction(0);
            }

            var actions = new List<AbstractIntervalAction>();
            var hasScatter = WinLines.Count(p => p.IsScatter) > 0;
            var hasWinLines = WinLines.Count(p => !p.IsScatter) > 0;
            // When every line is a scatter, the spin sound is stopped here and the win sound is
            // never played.
            if (!hasWinLines)
            {
                actions.Add(new StopSoundAction(SpinSound));
            }
            if (hasWinLines)
            {
                actions.Add(new PlaySoundAction(WinSound));
                actions.Add(AllLineBlinkAction());
                actions.Add(new StopSoundAction(WinSound));
            }

            if (hasScatter)
            {
                // The scatter blink is queued after the ordinary blink and after its win sound is
                // stopped.
                actions.Add(CreateSingleLineSoundBlinkAction(CreateAnimationItem()));
            }

            // The clear is always queued last, so lines drawn by either blink are removed after
            // all earlier steps.
            actions.Add(new ClearLinesAction(LineRenderer));

            return new SeriesAction(actions);
        }

        protected override Line GetScatterLine(int reelCount)
        {
            // Only a line's first cell is tested. Cells are counted row by row across the reels,
            // so with 5 reels, index 7 is reel 7 % 5 = 2 and row 7 / 5 = 1, read as
            // ViewReels[2][1]. The result is null when no scatter line starts on a scatter icon.
            return WinLines.FirstOrDefault(p =>
            {
                var index = p.IconsIndexes.First();
                return p.IsScatter &&
                       ScatterIcons.Contains(ViewReels[index % reelCount][index / reelCount]);
            });
        }

        private AbstractIntervalAction AllLineBlinkAction()
        {
            var actions = new List<AbstractIntervalAction>();
            var animationItems = GetAnimationData().IconsBatch;
            foreach (var icon in animationItems)
            {
                if (icon.IsAnimated)
                {
                    // Here a missing icon is guarded as well as a missing animation, and either
                    // gives a duration of 0.
                    var duration = Engine.IconModel.Icon(icon.DrawableIndex, true)?.GetAnimation(string.Empty)?.DurationInMilliseconds ?? 0;
                    var singleIconAction = new SequenceInterval(
                        StartAnimationOnIcon(icon.Reel, icon.Line),
                        new EmptyIntervalAction(duration),
                        StopAnimationOnIcon(icon.Reel, icon.Line));

                    actions.Add(singleIconAction);
                }
            }

            return new ParallelInterval(actions);
        }
        
        /// <summary>
        /// Same gathering as in the regular action; scatter wins are left out here, so scatter cells
        /// animate only in their own blink.
        /// </summary>
        private AnimationLinesDataItem GetAnimationData()
        {
            var animationData = new AnimationLinesDataItem();
            var reelCount = Engine.ReelConfig.ReelCount;
            var lineCount = Engine.ReelConfig.LineCount;

            var animationIcons = new bool[reelCount * lineCount];
            foreach (var line in WinLines.Where(p => !p.IsScatter))
            {
                foreach (var icon in line.IconsIndexes)
                {
                    if (animationIcons[icon]) continue;

                    animationData.IconsBatch.Add(GetIconInfo(icon));

                    animationIcons[icon] = true;
                }
            }

            return animationData;
        }
    }
}
