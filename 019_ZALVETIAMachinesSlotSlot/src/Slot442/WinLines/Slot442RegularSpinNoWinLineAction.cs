/*
 * Builds the win presentation for regular spins on reels that can show a tall wild symbol.
 * AllLineBlinkAction plays each collected icon's animation, plus any double-paying overlay, for
 * that icon's own animation length. This runs in parallel with the base line blink and has no
 * surrounding win sound. Per-line actions use this game's blink and sound-blink classes, and the
 * sound one gets the tall wild sound when the line's icons include that symbol.
 * CreateAnimationItem and GetAnimationData both add the top cell of a reel whose row 0 shows the
 * tall wild, each under its own condition.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Core;
using ZALVETIA.Machines.Core.BaseGame;
using ReelsEngine.BaseGame.Config;
using ZALVETIA.Machines.Core.Lines;
using ZALVETIA.Machines.Core.ReelNetAPI.Model;
using ZALVETIA.Machines.Core.ReelsSceneObjects;
using ZALVETIA.Machines.Slot.Actions.Lines;
using ZALVETIA.Machines.Slot.Slot.Slot377.Animations;
using ZALVETIA.Machines.Slot.Slot.Slot442.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot442.Features.DoublePayingSymbols.Controller;
using Evtero.Actions.Interval;
using Evtero.Scene.V3;
using ReelsEngine.V2ToV3Migration;
using Slots.Common.Utils;
using Line = ReelsEngine.BaseGame.ReelNetAPI.Line;

namespace ZALVETIA.Machines.Slot.Slot.Slot442.WinLines
{
    internal class Slot442RegularSpinNoWinLineAction : Slot377RegularSpinNoWinLineAction
    {
        private readonly Slot442IconsConfig _iconsConfig;
        private readonly Slot442DoublePayingSymbolsFeatureController _doublePayingSymbolsFeatureController;
        /// <summary>
        /// Handed to the per-line sound action only for lines whose icons include the tall wild
        /// symbol.
        /// </summary>
        private readonly SoundPlayerNode _tallWildSound;

        public Slot442RegularSpinNoWinLineAction(
            IReelEngine engine,
            List<List<int>> viewReels,
            IEnumerable<Line> winLines,
            ILineModel lineModel,
            IReelsLinesObject lineRenderer,
            ISpinConfig config,
            string animation,
            List<int> wildIndexes,
            List<int> bonusIndexes,
            List<int> scatterIndexes,
            SoundPlayerNode sound,
            SoundPlayerNode tallWildSound,
            Slot442IconsConfig iconsConfig,
            Slot442DoublePayingSymbolsFeatureController doublePayingSymbolsFeatureController,
            IList<int> excludeIndexes = null)
            : base(engine, viewReels, winLines, lineModel, lineRenderer, config, animation, wildIndexes, bonusIndexes,
                scatterIndexes, sound, excludeIndexes)
        {
            _iconsConfig = iconsConfig;
            _doublePayingSymbolsFeatureController = doublePayingSymbolsFeatureController;
            _tallWildSound = tallWildSound;
        }

        protected override AbstractIntervalAction AllLineBlinkAction(bool isRepeating = true)
        {
            var actions = new List<AbstractIntervalAction>();
            var batch = GetAnimationData();

            for (var i = 0; i < batch.IconsBatch.Count; i++)
            {
                var icon = batch.IconsBatch[i];

                if (icon.IsAnimated)
                {
                    // The hold is the icon's default-named animation length in ms. If the icon or
                    // its animation lookup yields null, the hold is 0 and the icon is stopped
                    // right after it starts.
                    var lengthIconAnimation = Engine.IconModel.Icon(icon.DrawableIndex)?.GetAnimation(string.Empty)?.DurationInMilliseconds ?? 0;

                    var animations = new List<AbstractIntervalAction>
                    {
                        StartAnimationOnIcon(icon.Reel, icon.Line)
                    };

                    if (_doublePayingSymbolsFeatureController.UiControlsDict.ContainsKey(icon))
                    {
                        animations.Add(_doublePayingSymbolsFeatureController.UiControlsDict[icon].WinAction());
                    }

                    var single = new SequenceInterval(
                        new ParallelInterval(animations),
                        new EmptyIntervalAction(lengthIconAnimation),
                        StopAnimationOnIcon(icon.Reel, icon.Line));

                    actions.Add(single);
                }
            }

            // The base blink joins the same parallel group, so it runs alongside the per-icon
            // animations.
            actions.Add(base.AllLineBlinkAction(isRepeating));

            // Unlike the auto-spin variant, no win sound wraps this group.
            var action = new ParallelInterval(
                actions);

            return action;
        }

        protected override AbstractIntervalAction GetSingleLineWithoutSoundAction(Line line)
        {
            // Builds the blink with this game's action so that double-paying icons on the line
            // also play the controller's win action.
            var animationItem = GetAnimationItem(line);
            var action = new Slot442SingleLineBlinkAction(
                Engine,
                WinLines,
                LineModel,
                LineRenderer,
                Config,
                Animation,
                animationItem,
                _doublePayingSymbolsFeatureController);
            return action;
        }

        protected override AbstractIntervalAction GetSingleLineWithSoundAction
            (Line line, AbstractIntervalAction noSoundAction)
        {
            var animationItem = GetAnimationItem(line);
            // Null is passed when the batch has no tall wild symbol, which leaves the sound
            // action's own sound unchanged.
            var soundPlayerNode = animationItem.IconsBatch.Any(x => x.DrawableIndex == _iconsConfig.TallWildSymbol)
                ? _tallWildSound
                : null;
            var action = new Slot442SingleLineSoundBlinkAction(
                Engine,
                WinLines,
                animationItem,
                _wildIndexes,
                soundPlayerNode,
                noSoundAction);
            return action;
        }

        protected override AnimationLinesDataItem CreateAnimationItem(Line line, int wildIconIndex = -1)
        {
            // The base item is extended: every reel holding a NoIcon cell in this line that has
            // the tall wild on row 0 gets an extra row-0 entry for the tall wild symbol.
            var animationLinesDataItem = base.CreateAnimationItem(line, wildIconIndex);

            // Distinct means a reel with several NoIcon cells in the line adds only one row-0
            // entry.
            var wildColumns = animationLinesDataItem.IconsBatch.Where(x => x.DrawableIndex == _iconsConfig.NoIcon)
                .Select(x => x.Reel)
                .Distinct()
                .ToList();

            foreach (var wildColumn in wildColumns)
            {
                if (IsTallWildOnReel(wildColumn))
                {
                    animationLinesDataItem.IconsBatch.Add(new IconIndex(wildColumn, 0,
                        _iconsConfig.TallWildSymbol, true));
                }
            }

            return animationLinesDataItem;
        }

        protected override AnimationLinesDataItem GetAnimationData()
        {
            var data = new AnimationLinesDataItem();
            var reelCount = Engine.ReelConfig.ReelCount;
            var lineCount = Engine.ReelConfig.LineCount;
            var isIconAddedToBatch = new bool[reelCount * lineCount];

            // Unlike the auto-spin variant, scatter lines are not skipped, so their icons are
            // collected too.
            foreach (var line in WinLines)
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

            for (var i = 0; i < ViewReels.Count; i++)
            {
                if (IsTallWildOnReel(i))
                {
                    // Row 0 of reel i has index i, because indexes run ReelCount * row + reel.
                    var iconIndex = (Engine.ReelConfig.ReelCount * 0) + i;

                    // For example, with 5 reels and 3 rows, reel 1 checks indexes 6 and 11, the
                    // lower two cells of that reel.
                    var alreadyAddedToWinlines = CheckWinlines(i, isIconAddedToBatch);

                    if (!isIconAddedToBatch[iconIndex])
                    {
                        // The tall wild's top cell is animated only when another cell of its reel
                        // is already part of a win.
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
        /// Only row 0 is inspected, so a reel counts as holding the tall wild only when row 0 shows
        /// that symbol.
        /// </summary>
        private bool IsTallWildOnReel(int reelIndex)
            => ViewReels[reelIndex][0] == _iconsConfig.TallWildSymbol;

        /// <summary>
        /// Returns true on the first flagged lower cell of the reel; with LineCount 1 there are no
        /// lower rows and it returns false.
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
