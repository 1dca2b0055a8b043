using System.Collections.Generic;
using System.Linq;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Scene.V3;
using ReelsEngine.BaseGame.Config;
using ZALVETIA.Machines.Core;
using ZALVETIA.Machines.Core.BaseGame;
using ZALVETIA.Machines.Core.Lines;
using ZALVETIA.Machines.Core.ReelsSceneObjects;
using ZALVETIA.Machines.Slot.Actions.Sounds;
using ZALVETIA.Machines.Slot.Slot.Slot384.Animations;
using ColoringLine = ReelsEngine.Lines.ColoringLine;
using Line = ReelsEngine.BaseGame.ReelNetAPI.Line;

namespace ZALVETIA.Machines.Slot.Slot.Slot377.Animations
{
    /// <summary>
    /// The scatters of a spin shown (the 4xx machines' scatter line, on their own engine, line model and renderer):
    /// each scatter of the view plays the given animation under the win sound; nothing when the view has none.
    /// </summary>
    internal class Slot377ScatterNoWinLineAction : Slot384AutoSpinNoWinLineAction
    {
        private readonly string _animation;
        private readonly List<int> _scatterIcons;

        public Slot377ScatterNoWinLineAction(IReelEngine engine, List<List<int>> viewReels, IEnumerable<Line> winLines,
            ILineModel lineModel, IReelsLinesObject lineRenderer, ISpinConfig config, string animation, SoundPlayerNode winSound,
            SoundPlayerNode spinSound, List<int> scatterIcons)
            : base(engine, viewReels, winLines, lineModel, lineRenderer, config, winSound, spinSound)
        {
            _animation = animation;
            _scatterIcons = scatterIcons;
        }

        protected override AbstractIntervalAction Build()
        {
            if (GetAnimationData().IconsBatch.Count == 0)
                return new EmptyIntervalAction(0);

            return new SequenceInterval(new PlaySoundAction(WinSound), IconsAction(new EmptyIntervalAction(0)), new StopSoundAction(WinSound));
        }

        protected override AnimationLinesDataItem GetAnimationData()
        {
            var result = new AnimationLinesDataItem();
            var reelCount = Engine.ReelConfig.ReelCount;
            for (var reel = 0; reel < ViewReels.Count; reel++)
            {
                for (var line = 0; line < ViewReels[reel].Count; line++)
                {
                    if (_scatterIcons.Contains(ViewReels[reel][line]))
                        result.IconsBatch.Add(GetIconInfo(line * reelCount + reel));
                }
            }

            return result;
        }

        protected override IEnumerable<ColoringLine> GetColoringLines() => Enumerable.Empty<ColoringLine>();

        protected override AbstractIntervalAction StartAnimationOnIcon(int reelIndex, int lineIndex) =>
            IconAnimation(reelIndex, lineIndex, true);

        protected override AbstractIntervalAction StopAnimationOnIcon(int reelIndex, int lineIndex) =>
            IconAnimation(reelIndex, lineIndex, false);

        private AbstractIntervalAction IconAnimation(int reelIndex, int lineIndex, bool start)
        {
            return new FuncIntervalAction(() =>
            {
                var icon = Engine.GetStopedEntity(reelIndex, lineIndex);
                if (icon == null)
                    return;
                if (start)
                    Engine.StartAnimation(icon, _animation);
                else
                    Engine.StopAnimation(icon, _animation);
            }, true);
        }
    }

    /// <summary>
    /// A regular spin's win lines (the 4xx machines' line, on their own engine, line model and renderer): all the
    /// lines drawn and their icons played under the win sound, then each paying line alone, drawn while its icons play
    /// for the spin config's blink (its duration times its iterations). The wild, bonus and scatter icons are the
    /// callers' lists, kept as they hand them; a scatter pay has no line of its own.
    /// </summary>
    internal class Slot377RegularSpinNoWinLineAction : Slot384AutoSpinNoWinLineAction
    {
        private readonly string _animation;
        protected readonly List<int> _wildIndexes;
        protected readonly IList<int> _excludeIndexes;

        public Slot377RegularSpinNoWinLineAction(IReelEngine engine, List<List<int>> viewReels, IEnumerable<Line> winLines,
            ILineModel lineModel, IReelsLinesObject lineRenderer, ISpinConfig config, string animation, List<int> wildIcons,
            List<int> bonusIcons, List<int> scatterIcons, SoundPlayerNode winSound, IList<int> excludeIndexes = null)
            : base(engine, viewReels, winLines, lineModel, lineRenderer, config, winSound, winSound)
        {
            _animation = animation;
            _wildIndexes = wildIcons ?? new List<int>();
            _excludeIndexes = excludeIndexes ?? new List<int>();
        }

        protected string Animation => _animation;

        protected override AbstractIntervalAction Build()
        {
            if (WinLines.Length == 0)
                return new EmptyIntervalAction(0);

            var singleLines = WinLines.Where(line => !line.IsScatter && !_excludeIndexes.Contains(line.LineIndex))
                .Select(line => GetSingleLineWithSoundAction(line, GetSingleLineWithoutSoundAction(line))).ToList();
            return new SequenceInterval(base.Build(), new SequenceInterval(singleLines.Count > 0 ? singleLines
                : new List<AbstractIntervalAction> { new EmptyIntervalAction(0) }));
        }

        /// <summary>A paying line alone: drawn while its icons play for the spin config's blink (its duration times its iterations).</summary>
        protected virtual AbstractIntervalAction GetSingleLineWithoutSoundAction(Line line)
        {
            var duration = (int)(Config.BlinkDuration * System.Math.Max(1, Config.BlinkIterations));
            var item = GetAnimationItem(line);
            return new SequenceInterval(
                new FuncIntervalAction(() => LineRenderer.DrawableLines.AddRange(item.LinesBatch), true),
                new ParallelInterval(item.IconsBatch.Select(icon => (AbstractIntervalAction)new SequenceInterval(
                    StartAnimationOnIcon(icon.Reel, icon.Line), new EmptyIntervalAction(duration), StopAnimationOnIcon(icon.Reel, icon.Line)))
                    .Append(new EmptyIntervalAction(duration)).ToList()),
                new FuncIntervalAction(() => item.LinesBatch.ForEach(coloured => LineRenderer.DrawableLines.Remove(coloured)), true));
        }

        /// <summary>The line alone with its sound, where its silent action is made already: the machine's own sound action.</summary>
        protected virtual AbstractIntervalAction GetSingleLineWithSoundAction(Line line, AbstractIntervalAction noSoundAction) =>
            GetSingleLineWithSoundAction(line);

        /// <summary>The line alone with its sound: the line's single action (these lines have no sound of their own).</summary>
        protected virtual AbstractIntervalAction GetSingleLineWithSoundAction(Line line) =>
            GetSingleLineWithoutSoundAction(line);

        protected AnimationLinesDataItem GetAnimationItem(Line line) => CreateAnimationItem(line);

        /// <summary>The cells of the win lines' icons, each once, by their places on the view counted row by row.</summary>
        protected Dictionary<int, ZALVETIA.Machines.Slot.Actions.NoWinLines.IconInfo> CreateIconInfo(IEnumerable<Line> winLines, IReadOnlyList<List<int>> viewReels)
        {
            var reelCount = Engine.ReelConfig.ReelCount;
            return winLines.SelectMany(line => line.IconsIndexes).Distinct().ToDictionary(position => position,
                position => new ZALVETIA.Machines.Slot.Actions.NoWinLines.IconInfo
                {
                    OrdinalNumber = position, ReelId = position % reelCount, RowId = position / reelCount,
                    IconId = viewReels[position % reelCount][position / reelCount]
                });
        }

        /// <summary>The line's icons and its coloured line (lines numbered from 1).</summary>
        protected virtual AnimationLinesDataItem CreateAnimationItem(Line line, int wildIconIndex = -1)
        {
            var item = new AnimationLinesDataItem();
            item.IconsBatch.AddRange(line.IconsIndexes.Select(GetIconInfo));
            item.LinesBatch.Add(LineModel.GetLine(line.LineIndex - 1));
            return item;
        }

        protected override AbstractIntervalAction StartAnimationOnIcon(int reelIndex, int lineIndex)
        {
            return new FuncIntervalAction(() =>
            {
                var icon = Engine.GetStopedEntity(reelIndex, lineIndex);
                if (icon != null)
                    Engine.StartAnimation(icon, _animation);
            }, true);
        }

        protected override AbstractIntervalAction StopAnimationOnIcon(int reelIndex, int lineIndex)
        {
            return new FuncIntervalAction(() =>
            {
                var icon = Engine.GetStopedEntity(reelIndex, lineIndex);
                if (icon != null)
                    Engine.StopAnimation(icon, _animation);
            }, true);
        }
    }
}
