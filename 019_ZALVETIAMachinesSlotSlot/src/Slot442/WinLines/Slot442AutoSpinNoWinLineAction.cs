/*
 * Builds the win presentation for auto spins. With no winning lines it returns a short delay.
 * Otherwise it animates every icon collected by GetAnimationData, adding any double-paying
 * overlay, and gives each icon a fixed hold time. This runs in parallel with the base class's line
 * blink, and the whole group is wrapped in the win sound. GetAnimationData collects each
 * non-scatter win icon once. It also adds the top cell of a reel showing the tall icon when a
 * lower cell of that reel is already in a win.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Core;
using ZALVETIA.Machines.Core.BaseGame;
using ReelsEngine.BaseGame.Config;
using ZALVETIA.Machines.Core.Lines;
using ZALVETIA.Machines.Core.ReelNetAPI.Model;
using ZALVETIA.Machines.Core.ReelsSceneObjects;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.Actions.Lines;
using ZALVETIA.Machines.Slot.Actions.Sounds;
using ZALVETIA.Machines.Slot.Slot.Slot384.Animations;
using ZALVETIA.Machines.Slot.Slot.Slot442.Features.DoublePayingSymbols.Controller;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Scene.V3;
using Slots.Common.Utils;
using Line = ReelsEngine.BaseGame.ReelNetAPI.Line;

namespace ZALVETIA.Machines.Slot.Slot.Slot442.WinLines
{
    internal class Slot442AutoSpinNoWinLineAction : Slot384AutoSpinNoWinLineAction
    {
        /// <summary>
        /// The fixed hold in milliseconds between starting and stopping each icon, used regardless
        /// of the icon's own animation length.
        /// </summary>
        private const int AnimationDuration = 3000;
        private const int Delay = 100;
        private readonly Slot442DoublePayingSymbolsFeatureController _doublePayingSymbolsFeatureController;
        private readonly int _tallIconId;

        public Slot442AutoSpinNoWinLineAction(
            IReelEngine engine,
            List<List<int>> viewReels,
            IEnumerable<Line> winLines,
            ILineModel lineModel,
            IReelsLinesObject lineRenderer,
            ISpinConfig config,
            SoundPlayerNode winSound,
            SoundPlayerNode fsSound,
            Slot442DoublePayingSymbolsFeatureController doublePayingSymbolsFeatureController,
            int freeSpinIconId = -1,
            int tallIconId = -1) : base(engine, viewReels, winLines, lineModel, lineRenderer, config, winSound,
            fsSound, freeSpinIconId)
        {
            _doublePayingSymbolsFeatureController = doublePayingSymbolsFeatureController;
            _tallIconId = tallIconId;
        }

        protected override AbstractIntervalAction Build()
        {
            // Any win line, including a lone scatter, takes the blink path; it is always built
            // with repetition enabled.
            if (WinLines.Length != 0)
            {
                return AllLineBlinkAction(true);
            }

            // Returns a 100 ms delay when there are no win lines, so the caller still receives an
            // action of non-zero length.
            return new DelayAction(Delay);
        }

        protected override AbstractIntervalAction AllLineBlinkAction(bool isRepeating)
        {
            var actions = new List<AbstractIntervalAction>();
            var batch = GetAnimationData();

            for (var i = 0; i < batch.IconsBatch.Count; i++)
            {
                var icon = batch.IconsBatch[i];

                if (icon.IsAnimated)
                {
                    var animations = new List<AbstractIntervalAction>
                    {
                        StartAnimationOnIcon(icon.Reel, icon.Line)
                    };

                    // Only icons registered with the double-paying controller get its win action,
                    // which runs in parallel with the icon's own animation.
                    if (_doublePayingSymbolsFeatureController.UiControlsDict.ContainsKey(icon))
                    {
                        animations.Add(_doublePayingSymbolsFeatureController.UiControlsDict[icon].WinAction());
                    }

                    // Each icon is stopped only after the fixed 3000 ms wait, so a shorter or
                    // longer icon animation is cut to that length.
                    var single = new SequenceInterval(
                        new ParallelInterval(animations),
                        new EmptyIntervalAction(AnimationDuration),
                        StopAnimationOnIcon(icon.Reel, icon.Line));

                    actions.Add(single);
                }
            }

            var playSound = (AbstractIntervalAction)new PlaySoundAction(WinSound);
            var stopSound = (AbstractIntervalAction)new StopSoundAction(WinSound);

            // The sound is muted only when the single win is a scatter; with two or more lines the
            // sound plays even if one of them is a scatter.
            if (WinLines.Length == 1 && WinLines[0].IsScatter)
            {
                playSound = new EmptyIntervalAction(0);
                stopSound = new EmptyIntervalAction(0);
            }

            // The base blink is added to the same parallel group, so it runs alongside the icon
            // animations and not after them.
            actions.Add(base.AllLineBlinkAction(isRepeating));

            var action = new SequenceInterval(
                playSound,
                new ParallelInterval(actions),
                stopSound);

            return action;
        }

        protected override AnimationLinesDataItem GetAnimationData()
        {
            var data = new AnimationLinesDataItem();
            var reelCount = Engine.ReelConfig.ReelCount;
            var lineCount = Engine.ReelConfig.LineCount;
            // One flag per cell stops an icon shared by several lines from being added twice. Cell
            // indexes run row by row, ReelCount * row + reel, so every index must be below
            // ReelCount * LineCount.
            var isIconAddedToBatch = new bool[reelCount * lineCount];

            foreach (var line in WinLines)
            {
                // Scatter lines add no icons here, and the lone-scatter case in AllLineBlinkAction
                // then animates only through the base blink.
                if (!line.IsScatter)
                {
                    foreach (var index in line.IconsIndexes)
                    {
                        if (!isIconAddedToBatch[index])
                        {
                            data.IconsBatch.Add(GetIconInfo(index));
                            isIconAddedToBatch[index] = true;
                        }
                    }
                }
            }

            // Only row 0 of each reel is compared with the tall icon id.
            for (var i = 0; i < ViewReels.Count; i++)
            {
                if (ViewReels[i][0] == _tallIconId)
                {
                    // Row 0 of reel i has index i. For example, with 5 reels and 3 rows, reel 2
                    // has cells 2, 7 and 12.
                    var iconIndex = (Engine.ReelConfig.ReelCount * 0) + i;

                    var alreadyAddedToWinlines = CheckWinlines(i, isIconAddedToBatch);

                    // The top cell is added only if no win line already included it and some lower
                    // cell of the same reel is in a win; otherwise a tall icon outside any win is
                    // not animated.
                    if (!isIconAddedToBatch[iconIndex])
                    {
                        if (alreadyAddedToWinlines)
                        {
                            data.IconsBatch.Add(GetIconInfo(iconIndex));
                            isIconAddedToBatch[iconIndex] = true;
                        }
                    }
                }
            }

            return data;
        }

        /// <summary>
        /// Checks rows 1 to LineCount - 1 of the reel against the flags. With 5 reels and 3 rows,
        /// reel 2 checks indexes 7 and 12; with a single row, the loop does not run and the method
        /// returns false.
        /// </summary>
        private bool CheckWinlines(int reelIndex, bool[] alreadyAdded)
        {
            for (int line = 1; line < Engine.ReelConfig.LineCount; line++)
            {
                var iconIndexAbove = Engine.ReelConfig.ReelCount * line + reelIndex;
                if (alreadyAdded[iconIndexAbove]) return true;
            }

            return false;
        }
    }
}
