using System.Collections.Generic;
using System.Linq;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Scene.V3;
using ReelsEngine.BaseGame.Config;
using ZALVETIA.Machines.Core.BaseGame;
using ZALVETIA.Machines.Core.ReelsSceneObjects;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.Actions.Sounds;
using ColoringLine = ReelsEngine.Lines.ColoringLine;
using Line = ReelsEngine.BaseGame.ReelNetAPI.Line;

namespace ZALVETIA.Machines.Core.Lines
{
    /// <summary>
    /// A scatter win on the machines' own engine, line model and renderer (the 4xx machines' form of the framework's
    /// scatter line): the spin sound stops when only scatters pay, the paying lines are
    /// drawn for the spin config's blink with the win sound, then the scatter line's icons play on their own.
    /// </summary>
    public class ScatterLineAction : BaseAction
    {
        protected readonly List<int> ScatterIcons;

        public ScatterLineAction(IReelEngine engine, List<List<int>> viewReels, IEnumerable<Line> winLines, ILineModel lineModel,
            IReelsLinesObject lineRenderer, ISpinConfig config, string animation, SoundPlayerNode winLinesSound, SoundPlayerNode spinSound,
            IEnumerable<int> scatterIcons)
        {
            Engine = engine;
            ViewReels = viewReels;
            WinLines = (winLines ?? Enumerable.Empty<Line>()).ToArray();
            LineModel = lineModel;
            LineRenderer = lineRenderer;
            Config = config;
            Animation = animation;
            WinSound = winLinesSound;
            SpinSound = spinSound;
            ScatterIcons = (scatterIcons ?? Enumerable.Empty<int>()).ToList();
        }

        protected IReelEngine Engine { get; }

        protected List<List<int>> ViewReels { get; }

        protected Line[] WinLines { get; }

        protected ILineModel LineModel { get; }

        protected IReelsLinesObject LineRenderer { get; }

        protected ISpinConfig Config { get; }

        protected string Animation { get; }

        protected SoundPlayerNode WinSound { get; }

        protected SoundPlayerNode SpinSound { get; }

        protected override AbstractIntervalAction Build()
        {
            var actions = new List<AbstractIntervalAction>();
            if (WinLines.All(line => line.LineIndex == 0) && SpinSound != null)
                actions.Add(new StopSoundAction(SpinSound));
            if (WinLines.Any(line => line.LineIndex != 0))
            {
                var lines = GetColoringLines().ToList();
                if (WinSound != null)
                    actions.Add(new PlaySoundAction(WinSound));
                actions.Add(new FuncIntervalAction(() => LineRenderer?.DrawableLines.AddRange(lines), true));
                actions.Add(new EmptyIntervalAction(Config?.BlinkDuration ?? 0));
                actions.Add(new FuncIntervalAction(() => LineRenderer?.DrawableLines.Clear(), true));
                if (WinSound != null)
                    actions.Add(new StopSoundAction(WinSound));
            }
            actions.Add(CreateSingleLineSoundBlinkAction(CreateAnimationItem()));
            return new SequenceInterval(actions);
        }

        /// <summary>The coloured lines of the paying lines (line 0 is the scatters').</summary>
        protected virtual IEnumerable<ColoringLine> GetColoringLines() =>
            WinLines.Where(line => line.LineIndex > 0 && line.LineIndex <= LineModel.LineCount).Select(line => LineModel.GetLine(line.LineIndex - 1));

        /// <summary>The scatter line's icons.</summary>
        protected virtual AnimationLinesDataItem CreateAnimationItem()
        {
            var item = new AnimationLinesDataItem();
            var scatterLine = GetScatterLine(ViewReels.Count);
            if (scatterLine?.IconsIndexes != null)
                item.IconsBatch.AddRange(scatterLine.IconsIndexes.Select(GetIconInfo));
            return item;
        }

        /// <summary>The first line that pays scatters.</summary>
        protected virtual Line GetScatterLine(int reelCount) => WinLines.FirstOrDefault(line => line.IsScatter);

        /// <summary>The cell at a place on the view counted row by row, with its icon.</summary>
        protected virtual IconIndex GetIconInfo(int icon)
        {
            var reelCount = ViewReels.Count;
            return new IconIndex(icon % reelCount, icon / reelCount, GetDrawId(icon % reelCount, icon / reelCount));
        }

        protected int GetDrawId(int reel, int row) => ViewReels[reel][row];

        /// <summary>The scatters' icons played on their own with the win sound's line.</summary>
        protected virtual AbstractIntervalAction CreateSingleLineSoundBlinkAction(AnimationLinesDataItem animationItem) =>
            new SingleLineSoundBlinkAction(Engine, WinLines, animationItem, null, null, LineModel, LineRenderer, Config, Animation);
    }
}
