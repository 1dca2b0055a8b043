/*
 * Scatter line action that plays the big-video action before the usual scatter presentation. It
 * builds a fixed series: a stop-sound step first when every win line has index 0, then the big
 * video, then the win sound around an all-lines blink, and last a single-line blink driven by the
 * animation item.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Slot.Actions.Lines;
using ZALVETIA.Machines.Slot.Actions.Sounds;
using Evtero.Actions;
using Evtero.Actions.Interval;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.Lines;
using ReelsEngine.ReelsSceneObjects;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.BigVideoActions.Lines
{
    internal class ScatterLineActionWithBigIcon : ScatterLineAction
    {
        /// <summary>
        /// Supplied by the animation component and placed in the series exactly once.
        /// </summary>
        private readonly AbstractIntervalAction _bigVideoAction;

        public ScatterLineActionWithBigIcon(ReelEngine engine, List<List<int>> viewReels, IEnumerable<Line> winLines, ILineModel lineModel, IReelsLinesObject lineRenderer, ISpinConfig config, string animation, ISoundPlayerWrapper winLinesSound, ISoundPlayerWrapper spinSound, IEnumerable<int> scatterIcons, AbstractIntervalAction bigVideoAction) : base(engine, viewReels, winLines, lineModel, lineRenderer, config, animation, winLinesSound, spinSound, scatterIcons)
        {
            _bigVideoAction = bigVideoAction;
        }

        protected override AbstractIntervalAction Build()
        {
            List<AbstractIntervalAction> actions = new List<AbstractIntervalAction>();
            // The item is created before the series and used only by the final single-line step.
            AnimationLinesDataItem animationItem = CreateAnimationItem();

            // All returns true for an empty WinLines, so no win lines also adds the stop-sound
            // step.
            if (WinLines.All(p => p.LineIndex == 0))
            {
                actions.Add(CreateStopSoundAction());
            }
            // The big video always plays before the win sound starts.
            actions.Add(_bigVideoAction);
            actions.Add(new PlaySoundAction(WinSound));
            actions.Add(AllLinesBlinkAction());
            actions.Add(new StopSoundAction(WinSound));
            actions.Add(CreateSingleLineSoundBlinkAction(animationItem));

            return new SeriesAction(actions);
        }
    }
}
