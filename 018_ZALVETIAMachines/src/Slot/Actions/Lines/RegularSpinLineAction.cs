using System.Collections.Generic;
using System.Linq;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Ext.Actions;
using ReelsEngine;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.Lines;
using ReelsEngine.ReelsSceneObjects;
using ReelsEngine.V2ToV3Migration;
using ZALVETIA.Machines.Slot.Actions.Sounds;

namespace ZALVETIA.Machines.Slot.Actions.Lines
{
    /// <summary>
    /// A regular spin's win lines: all of them blink once with the win sound, each line then shows on its own with its
    /// sound, and the lines keep showing (silent) until the next spin skips them. Lines that pay only bonus or
    /// scatter icons are left to their own actions.
    /// </summary>
    public class RegularSpinLineAction : LineActionBase
    {
        protected readonly List<int> _wildIndexes;
        protected readonly List<int> _bonusIndexes;
        protected readonly List<int> _scatterIndexes;

        public RegularSpinLineAction(ReelEngine engine, List<List<int>> viewReels, IEnumerable<Line> winLines,
            ILineModel lineModel, IReelsLinesObject lineRenderer, ISpinConfig config, string animation,
            List<int> wildIndexes, List<int> bonusIndexes, List<int> scatterIndexes, ISoundPlayerWrapper sound)
            : base(engine, viewReels, winLines, lineModel, lineRenderer, config, animation, sound)
        {
            _wildIndexes = wildIndexes ?? new List<int>();
            _bonusIndexes = bonusIndexes ?? new List<int>();
            _scatterIndexes = scatterIndexes ?? new List<int>();
        }

        protected override AbstractIntervalAction Build()
        {
            var lines = WinLines.Where(line => !IsBonusOrScatterWinLine(line)).ToList();
            if (lines.Count == 0)
                return new EmptyIntervalAction(0);

            var firstPass = new List<AbstractIntervalAction>
            {
                new PlaySoundAction(WinSound),
                AllLineBlinkAction(false),
                new StopSoundAction(WinSound)
            };
            var loop = new List<AbstractIntervalAction> { AllLineBlinkAction() };
            foreach (var line in lines)
            {
                firstPass.Add(GetSingleLineWithSoundAction(line));
                loop.Add(GetSingleLineWithoutSoundAction(line));
            }
            return new SeriesAction(new SkippableSeriesAction(firstPass), new RepeatInterval(new SkippableSeriesAction(loop), 0));
        }

        /// <summary>A line that pays no line (index 0) or is made only of bonus or scatter icons.</summary>
        protected bool IsBonusOrScatterWinLine(Line line)
        {
            if (line.LineIndex == 0)
                return true;
            var reelCount = Engine.ReelConfig.ReelCount;
            return line.IconsIndexes.Select(p => ViewReels[p % reelCount][p / reelCount])
                .All(icon => _bonusIndexes.Contains(icon) || _scatterIndexes.Contains(icon));
        }
    }
}
