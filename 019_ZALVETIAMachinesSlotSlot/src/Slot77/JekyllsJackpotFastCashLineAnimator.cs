using System.Collections.Generic;
using Evtero.Actions.Interval;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.Lines;
using ReelsEngine.ReelsSceneObjects;

namespace ZALVETIA.Machines.Slot.Slot.Slot77
{
    /// <summary>
    /// The fast cash wins of the jackpot machines (77 and those built on it: 89, 103, 128): each cash icon that pays
    /// on its own (a line of id 0 with one cell) plays its animation and its icon's sound in turn, for a blink's time.
    /// </summary>
    public class JekyllsJackpotFastCashLineAnimator
    {
        protected readonly ReelEngine _engine;

        protected readonly ILineModel _lineModel;

        protected readonly string _animationName;

        protected readonly IReelsLinesObject _lineRenderer;

        public JekyllsJackpotFastCashLineAnimator(ReelEngine engine, ILineModel lineModel, string animationName, IReelsLinesObject lineRenderer)
        {
            _engine = engine;
            _lineModel = lineModel;
            _animationName = animationName;
            _lineRenderer = lineRenderer;
        }

        /// <summary>The cash icons of the lines (their one cell each) animated one after another, with their sounds.</summary>
        public virtual AbstractIntervalAction BuildFastCashLineAnimation(List<Line> fastCashLines, List<List<int>> viewReels,
            IReelSoundModel soundModel, ISpinConfig config)
        {
            var reelCount = viewReels.Count;
            var actions = new List<AbstractIntervalAction> { ActionPlans.Line.ClearLines(_lineRenderer) };
            foreach (var line in fastCashLines)
            {
                // The cell is counted row by row: with 5 reels, cell 7 is reel 2, row 1.
                var cell = line.IconsIndexes[0];
                var reel = cell % reelCount;
                var row = cell / reelCount;
                var sound = _engine.IconModel.GetIconSound(CorrectIconId(viewReels[reel][row]));
                actions.Add(ActionPlans.Line.StartAnimationOnIcon(_engine, reel, row, _animationName));
                actions.Add(ActionPlans.Sounds.Play(sound));
                actions.Add(ActionPlans.Delay(config.BlinkDuration * 2 * config.BlinkIterations));
                actions.Add(ActionPlans.Sounds.Stop(sound));
                actions.Add(ActionPlans.Line.StopAnimationOnIcon(_engine, reel, row, _animationName));
            }
            return new SequenceInterval(actions);
        }

        /// <summary>The icon id the cash icon's sound is looked up by (a machine may map the id it draws).</summary>
        protected virtual int CorrectIconId(int iconIndex)
        {
            return iconIndex;
        }
    }
}
