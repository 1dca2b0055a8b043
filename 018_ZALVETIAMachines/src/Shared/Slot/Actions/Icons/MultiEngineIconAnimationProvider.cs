/*
 * Starts and stops an animation on one icon, given by reel and line, of whichever reel engine the
 * multi-engine reports as active, passing the work to the shared line action plans.
 */
using Evtero.Actions.Interval;
using ReelsEngine.BaseGame;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;

namespace ZALVETIA.Machines.Shared.Slot.Actions.Icons
{
    /// <summary>
    /// Animates the icons of the engine that plays now, among a multi-engine machine's engines.
    /// </summary>
    public class MultiEngineIconAnimationProvider : IIconAnimationProvider
    {
        private readonly IMultiReelEngine _reelEngines;

        public MultiEngineIconAnimationProvider(IMultiReelEngine reelEngines)
        {
            _reelEngines = reelEngines;
        }

        public AbstractIntervalAction GetAnimationOnIcon(int reel, int line, string animation) =>
            ActionPlans.Line.StartAnimationOnIcon(ActiveEngine, reel, line, animation);

        public AbstractIntervalAction StopAnimationOnIcon(int reel, int line, string animation) =>
            ActionPlans.Line.StopAnimationOnIcon(ActiveEngine, reel, line, animation);

        /// <summary>
        /// Read again on every call rather than kept, so a change of active engine between start
        /// and stop is followed.
        /// </summary>
        private ReelsEngine.ReelEngine ActiveEngine => _reelEngines.ReelEngines[_reelEngines.GetActiveEngineIndex()];
    }
}
