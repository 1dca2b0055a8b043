using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Core;
using ZALVETIA.Machines.Core.BaseGame;
using ReelsEngine.BaseGame.Config;
using ZALVETIA.Machines.Core.Lines;
using ZALVETIA.Machines.Core.ReelsSceneObjects;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.Actions.Sounds;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Scene.V3;
using ColoringLine = ReelsEngine.Lines.ColoringLine;
using Line = ReelsEngine.BaseGame.ReelNetAPI.Line;

namespace ZALVETIA.Machines.Slot.Slot.Slot384.Animations
{
    /// <summary>
    /// Auto-spin and free-spin win lines of the MAAS machines (417-455 build on it, 421's scatter line plays it):
    /// with no win it only waits the shorter of the no-win and the auto-spins' small delay; with a win the win sound
    /// plays around each winning icon's animation (but the free spin icon's), run beside the line blink, which
    /// colours no line. On the machines' own engine, line model and renderer;
    /// Slot421AutoSpinNoWinLineAction does the same on its machine.
    /// </summary>
    internal class Slot384AutoSpinNoWinLineAction : BaseAction
    {
        private const int AnimationDuration = 3000;
        private const string IconAnimation = "repeated";

        private readonly int _freeSpinIconId;

        public Slot384AutoSpinNoWinLineAction(IReelEngine engine, List<List<int>> viewReels, IEnumerable<Line> winLines,
            ILineModel lineModel, IReelsLinesObject lineRenderer, ISpinConfig config, SoundPlayerNode winSound,
            SoundPlayerNode fsSound, int freeSpinIconId = -1)
        {
            Engine = engine;
            ViewReels = viewReels;
            WinLines = (winLines ?? Enumerable.Empty<Line>()).ToArray();
            LineModel = lineModel;
            LineRenderer = lineRenderer;
            Config = config;
            WinSound = winSound;
            _freeSpinIconId = freeSpinIconId;
        }

        protected IReelEngine Engine { get; }

        protected List<List<int>> ViewReels { get; }

        protected Line[] WinLines { get; }

        protected ILineModel LineModel { get; }

        protected IReelsLinesObject LineRenderer { get; }

        protected ISpinConfig Config { get; }

        protected SoundPlayerNode WinSound { get; }

        /// <summary>No win: the auto spin's no-win wait; a win: the win sound around the icons and the blink.</summary>
        protected override AbstractIntervalAction Build()
        {
            if (WinLines.Length == 0)
                return new DelayAction(Config.NoWinDelay);

            return new SequenceInterval(new PlaySoundAction(WinSound), IconsAction(AllLineBlinkAction(true)),
                new StopSoundAction(WinSound));
        }

        /// <summary>The line blink: this action colours no line, so it is over at once.</summary>
        /// <summary>The win lines drawn while the winning icons play (their coloured lines in the renderer's drawn lines).</summary>
        protected virtual AbstractIntervalAction AllLineBlinkAction(bool isRepeating = true)
        {
            var lines = GetColoringLines().ToList();
            if (lines.Count == 0)
                return new EmptyIntervalAction(0);

            return new SequenceInterval(new FuncIntervalAction(() => LineRenderer.DrawableLines.AddRange(lines), true),
                new EmptyIntervalAction(AnimationDuration), new FuncIntervalAction(() => LineRenderer.DrawableLines.Clear(), true));
        }

        /// <summary>The win lines' coloured lines (the line model's, scatter pays having none; lines numbered from 1).</summary>
        protected virtual IEnumerable<ColoringLine> GetColoringLines()
        {
            return WinLines.Where(line => !line.IsScatter).Select(line => LineModel.GetLine(line.LineIndex - 1));
        }

        protected AbstractIntervalAction IconsAction(AbstractIntervalAction blink)
        {
            var actions = new List<AbstractIntervalAction>();
            foreach (var icon in GetAnimationData().IconsBatch)
            {
                if (!icon.IsAnimated || icon.DrawableIndex == _freeSpinIconId)
                    continue;

                actions.Add(new SequenceInterval(StartAnimationOnIcon(icon.Reel, icon.Line),
                    new EmptyIntervalAction(AnimationDuration), StopAnimationOnIcon(icon.Reel, icon.Line)));
            }

            actions.Add(blink);
            return new ParallelInterval(actions);
        }

        /// <summary>The icons of the winning lines (scatters left out), each cell once.</summary>
        protected virtual AnimationLinesDataItem GetAnimationData()
        {
            var result = new AnimationLinesDataItem();
            var added = new bool[Engine.ReelConfig.ReelCount * Engine.ReelConfig.LineCount];
            foreach (var line in WinLines)
            {
                if (line.IsScatter)
                    continue;

                foreach (var index in line.IconsIndexes)
                {
                    if (added[index])
                        continue;

                    result.IconsBatch.Add(GetIconInfo(index));
                    added[index] = true;
                }
            }

            return result;
        }

        /// <summary>The cell of a flat index (row times reel count plus reel) and the icon on it.</summary>
        protected virtual IconIndex GetIconInfo(int index)
        {
            var reelCount = Engine.ReelConfig.ReelCount;
            var reel = index % reelCount;
            var line = index / reelCount;
            return new IconIndex(reel, line, ViewReels[reel][line], true);
        }

        protected virtual AbstractIntervalAction StartAnimationOnIcon(int reelIndex, int lineIndex)
        {
            return new FuncIntervalAction(() =>
            {
                var icon = Engine.GetStopedEntity(reelIndex, lineIndex);
                if (icon != null)
                    Engine.StartAnimation(icon, IconAnimation);
            }, true);
        }

        protected virtual AbstractIntervalAction StopAnimationOnIcon(int reelIndex, int lineIndex)
        {
            return new FuncIntervalAction(() =>
            {
                var icon = Engine.GetStopedEntity(reelIndex, lineIndex);
                if (icon != null)
                    Engine.StopAnimation(icon, IconAnimation);
            }, true);
        }
    }
}
