using System.Collections.Generic;
using System.Linq;
using Evtero.Actions.Interval;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.Lines;
using ReelsEngine.ReelsSceneObjects;
using ReelsEngine.V2ToV3Migration;
using ZALVETIA.Machines.Slot.Actions.Sounds;

namespace ZALVETIA.Machines.Slot.Actions.Lines
{
    /// <summary>
    /// What the win-line animations share: the spin's win lines on the reels, the lines' colours from the line model,
    /// and the steps they are made of (all lines blinking, one line with its icons, the scatter or bonus icons framed).
    /// A win line of index 0 pays without a line (scatters, bonus icons).
    /// </summary>
    public abstract class LineActionBase : BaseAction
    {
        protected LineActionBase(ReelEngine engine, List<List<int>> viewReels, IEnumerable<Line> winLines,
            ILineModel lineModel, IReelsLinesObject lineRenderer, ISpinConfig config, string animation,
            ISoundPlayerWrapper winSound)
        {
            Engine = engine;
            ViewReels = viewReels;
            WinLines = (winLines ?? Enumerable.Empty<Line>()).ToArray();
            LineModel = lineModel;
            LineRenderer = lineRenderer;
            Config = config;
            Animation = animation;
            WinSound = winSound;
        }

        protected ReelEngine Engine { get; }

        protected List<List<int>> ViewReels { get; }

        protected Line[] WinLines { get; }

        protected ILineModel LineModel { get; }

        protected IReelsLinesObject LineRenderer { get; }

        protected ISpinConfig Config { get; }

        protected string Animation { get; }

        protected ISoundPlayerWrapper WinSound { get; }

        /// <summary>The coloured lines of the paying lines.</summary>
        protected virtual IEnumerable<ColoringLine> GetColoringLines()
        {
            return WinLines.Where(line => line.LineIndex > 0 && line.LineIndex <= LineModel.LineCount)
                .Select(line => LineModel.GetLine(line.LineIndex - 1));
        }

        /// <summary>Every paying line drawn and blinking (again and again when repeating).</summary>
        protected virtual AbstractIntervalAction AllLineBlinkAction(bool isRepeating = true)
        {
            return AllLineBlinkAction(GetColoringLines(), isRepeating);
        }

        protected AbstractIntervalAction AllLineBlinkAction(IEnumerable<ColoringLine> lines, bool isRepeating = true)
        {
            return new AllLinesBlinkAction(Engine, lines, LineRenderer, Config, isRepeating ? Config.BlinkIterations : 1);
        }

        /// <summary>All the paying lines blink once through the configured iterations.</summary>
        protected virtual AbstractIntervalAction AllLinesBlinkAction()
        {
            return new AllLinesBlinkAction(Engine, GetColoringLines(), LineRenderer, Config);
        }

        /// <summary>One win line: its icons, and the line's colour around each of them and along the line.</summary>
        protected virtual AnimationLinesDataItem CreateAnimationItem(Line line, int wildIconIndex = -1)
        {
            var item = new AnimationLinesDataItem();
            var reelCount = Engine.ReelConfig.ReelCount;
            var color = line.LineIndex > 0 ? LineModel.GetLine(line.LineIndex - 1).Color : Evtero.Color.Yellow;
            foreach (var position in line.IconsIndexes)
            {
                var reel = position % reelCount;
                var row = position / reelCount;
                item.IconsBatch.Add(new IconIndex(reel, row, ViewReels[reel][row]));
                item.LinesBatch.Add(new ColoringLine(color, LineModel.GetSymbolBoundLine(position).Line));
            }
            if (line.LineIndex > 0)
            {
                item.LinesBatch.Add(LineModel.GetLine(line.LineIndex - 1));
            }
            return item;
        }

        /// <summary>The icons that pay without a line (index 0), each framed.</summary>
        protected virtual AnimationLinesDataItem CreateAnimationItem()
        {
            var item = new AnimationLinesDataItem();
            foreach (var line in WinLines.Where(line => line.LineIndex == 0))
            {
                var lineItem = CreateAnimationItem(line);
                item.IconsBatch.AddRange(lineItem.IconsBatch);
                item.LinesBatch.AddRange(lineItem.LinesBatch);
            }
            return item;
        }

        protected AnimationLinesDataItem GetAnimationItem(Line line)
        {
            return CreateAnimationItem(line);
        }

        protected AbstractIntervalAction AddDrawableLines(List<ColoringLine> lines)
        {
            return ActionPlans.Line.AddLinesToDraw(LineRenderer, lines);
        }

        /// <summary>The item's lines drawn and blinking while its icons play, with the win sound.</summary>
        protected AbstractIntervalAction CreateSingleLineSoundBlinkAction(AnimationLinesDataItem item)
        {
            return new SingleLineSoundBlinkAction(Engine, WinLines, item, new int[0], null, LineModel, LineRenderer,
                Config, Animation, WinSound);
        }

        protected virtual AbstractIntervalAction GetSingleLineWithSoundAction(Line line)
        {
            return new SingleLineSoundBlinkAction(Engine, WinLines, GetAnimationItem(line), new int[0], null, LineModel,
                LineRenderer, Config, Animation, WinSound);
        }

        protected virtual AbstractIntervalAction GetSingleLineWithoutSoundAction(Line line)
        {
            return new SingleLineSoundBlinkAction(Engine, WinLines, GetAnimationItem(line), new int[0], null, LineModel,
                LineRenderer, Config, Animation, null);
        }

        protected AbstractIntervalAction NoWinAction()
        {
            return new DelayAction(Config.NoWinDelay);
        }

        protected static AbstractIntervalAction Sound(ISoundPlayerWrapper sound, bool play)
        {
            return sound == null ? new EmptyIntervalAction(0) :
                play ? new PlaySoundAction(sound) : new StopSoundAction(sound);
        }
    }
}
