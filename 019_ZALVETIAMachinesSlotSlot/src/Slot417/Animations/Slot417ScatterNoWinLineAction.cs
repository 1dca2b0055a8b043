/*
 * Presents the scatter win line for this slot. It finds the first scatter win line whose first
 * cell shows a scatter icon and turns that line's cells into an animation batch. It then plays
 * that batch through a single-line blink that lasts at least the scatter sound length. Reel and
 * row positions are derived from the params config's reel count, not the engine's.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Core;
using ZALVETIA.Machines.Core.BaseGame;
using ReelsEngine.BaseGame.Config;
using ZALVETIA.Machines.Core.Lines;
using ZALVETIA.Machines.Core.ReelNetAPI.Model;
using ZALVETIA.Machines.Core.ReelsSceneObjects;
using ZALVETIA.Machines.Slot.Slot.Slot355;
using ZALVETIA.Machines.Slot.Slot.Slot355.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot379.ActionProviders.WinLines;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Scene.V3;
using ColoringLine = ReelsEngine.Lines.ColoringLine;
using Line = ReelsEngine.BaseGame.ReelNetAPI.Line;

namespace ZALVETIA.Machines.Slot.Slot.Slot417.Animations
{
    internal class Slot417ScatterNoWinLineAction : ScatterLineAction
    {
        /// <summary>
        /// Given in milliseconds and passed as the sound duration, so the scatter blink is padded
        /// to at least 1750 ms.
        /// </summary>
        private const int ScatterSoundDuration = 1750;
        
        private readonly Slot355ReelEngineHelper _reelEngineHelper;
        
        /// <summary>
        /// Source of the reel count used both to find the scatter line and to map cell numbers to
        /// reel and row.
        /// </summary>
        protected readonly ISlot355ParamsConfig ParamsConfig;

        public Slot417ScatterNoWinLineAction(
            Slot355ReelEngineHelper reelEngineHelper,
            ISlot355ParamsConfig paramsConfig,
            IReelEngine engine,
            List<List<int>> viewReels,
            IEnumerable<Line> winLines,
            ILineModel lineModel,
            IReelsLinesObject lineRenderer,
            ISpinConfig config,
            string animation,
            SoundPlayerNode winLinesSound,
            SoundPlayerNode spinSound,
            IEnumerable<int> scatterIcons
        ) : base(
            engine,
            viewReels,
            winLines,
            lineModel,
            lineRenderer,
            config,
            animation,
            winLinesSound,
            spinSound,
            scatterIcons
        )
        {
            _reelEngineHelper = reelEngineHelper;
            ParamsConfig = paramsConfig;
        }
        
        protected override AnimationLinesDataItem CreateAnimationItem()
        {
            var animationLines = new AnimationLinesDataItem();
            var reelCount = ParamsConfig.ReelCount;
            var scatterLine = GetScatterLine(reelCount);

            // A missing scatter line, or one without icons, yields an empty batch instead of
            // failing.
            if (scatterLine?.IconsIndexes == null)
                return animationLines;

            foreach (var icon in scatterLine.IconsIndexes)
                animationLines.IconsBatch.Add(GetIconInfo(icon));

            return animationLines;
        }
        
        /// <summary>
        /// A cell number maps to reel icon % reelCount and row icon / reelCount. For example, with
        /// 5 reels cell 7 is reel 2, row 1. Only each line's first cell is checked against the
        /// scatter icons.
        /// </summary>
        protected override Line GetScatterLine(int reelCount) =>
            WinLines.FirstOrDefault(p =>
            {
                var icon = p.IconsIndexes.First();
                return p.IsScatter && ScatterIcons.Contains(ViewReels[icon % reelCount][icon / reelCount]);
            });
        
        /// <summary>
        /// Uses the same cell-to-reel/row mapping as the scatter lookup, then resolves the drawable
        /// id at that position.
        /// </summary>
        protected override IconIndex GetIconInfo(int icon)
        {
            var reelCount = ParamsConfig.ReelCount;
            var reelIdx = icon % reelCount;
            var rowIdx = icon / reelCount;
            var drawableIdx = GetDrawId(reelIdx, rowIdx);
            return new IconIndex(reelIdx, rowIdx, drawableIdx, true);
        }

        protected override IEnumerable<ColoringLine> GetColoringLines() => new List<ColoringLine>();

        /// <summary>
        /// The action gets an empty wild list, no soundless action and the "anticipation" animation
        /// name. Its duration is fixed to the scatter sound length.
        /// </summary>
        protected override AbstractIntervalAction CreateSingleLineSoundBlinkAction(
            AnimationLinesDataItem animationItem)
        {
            return new Slot417SingleLineSoundBlinkAction(
                _reelEngineHelper,
                Engine,
                WinLines,
                animationItem,
                new int[0],
                ScatterSoundDuration,
                null,
                LineModel,
                LineRenderer,
                Config,
                Animation,
                "anticipation");
        }
    }
}
