using System.Collections.Generic;
using System.Linq;
using Evtero.Actions.Interval;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.Lines;
using ReelsEngine.ReelsSceneObjects;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Slot.Slot77
{
    /// <summary>
    /// The action plans of the jackpot machines (77 and those built on it): a win's fast cash lines (a cash icon that
    /// pays on its own: line id 0, one cell) are shown first by the fast cash animator, then its other lines as
    /// usual.
    /// </summary>
    public class JekyllsJackpotActionPlanBuilder : BaseActionPlanBuilder
    {
        protected readonly JekyllsJackpotFastCashLineAnimator _fastCashLineAnimator;

        protected readonly ICustomBonusGraphicsSlotParams _bonusParams;

        public JekyllsJackpotActionPlanBuilder(ReelEngine engine, ILineModel lineModel, IReelsLinesObject lineRenderer,
            string animationName, IList<IReelAnimationActivator> anticipatorActivator, IReelAnimationActivator wildActivator,
            IReelAnimationActivator featureActivator, List<IconDescr> wildIcons, IWildEnumerator wildEnumerator,
            ICustomBonusGraphicsSlotParams bonusParams, JekyllsJackpotFastCashLineAnimator fastCashLineAnimator)
            : base(engine, lineModel, lineRenderer, animationName, anticipatorActivator, wildActivator, featureActivator,
                wildIcons, wildEnumerator)
        {
            _bonusParams = bonusParams;
            _fastCashLineAnimator = fastCashLineAnimator;
        }

        /// <summary>A cash icon's own win: line id 0 with its one cell.</summary>
        protected static bool IsFastCashLine(Line line)
        {
            return line.LineIndex == 0 && line.IconsIndexes.Count == 1;
        }

        public override AbstractIntervalAction BuildRegularLineAnimation(List<Line> winLines, List<List<int>> viewReels,
            ISpinConfig config, IReelSoundModel sounds)
        {
            return new SequenceInterval(BuildFastCashLineAnimation(winLines, viewReels, sounds, config),
                base.BuildRegularLineAnimation(winLines.Where(line => !IsFastCashLine(line)).ToList(), viewReels, config, sounds));
        }

        /// <summary>The win's fast cash lines, animated by the fast cash animator.</summary>
        protected virtual AbstractIntervalAction BuildFastCashLineAnimation(IEnumerable<Line> winLines,
            List<List<int>> viewReels, IReelSoundModel soundModel, ISpinConfig config)
        {
            return _fastCashLineAnimator.BuildFastCashLineAnimation(winLines.Where(IsFastCashLine).ToList(), viewReels,
                soundModel, config);
        }
    }
}
