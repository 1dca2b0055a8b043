/*
 * Builds the start and stop animation actions for an icon through ActionPlans.Line on the
 * underlying reel engine. It only returns these actions and does not run them.
 */
using Evtero.Actions.Interval;
using ReelsEngine.BaseGame;
using ZALVETIA.Machines.Core;

namespace ZALVETIA.Machines.Shared.Slot.Actions.Icons
{
    /// <summary>
    /// Animates the icons of the machine's reel engine (the engine that a single-engine slot's decorator stands for).
    /// </summary>
    public class IconAnimationProvider : IIconAnimationProvider
    {
        private readonly IReelEngine _reelEngine;

        public IconAnimationProvider(IReelEngine reelEngine)
        {
            _reelEngine = reelEngine;
        }

        /// <summary>
        /// Resolved on each call. A ReelsEngine.ReelEngine is used as it is; any other engine is
        /// cast to ReelEngineDecoratorComponent, so a different IReelEngine throws
        /// InvalidCastException here.
        /// </summary>
        private ReelsEngine.ReelEngine Engine => _reelEngine as ReelsEngine.ReelEngine ?? ((EnvironmentComponents.ReelEngineDecoratorComponent)_reelEngine).Engine;

        public AbstractIntervalAction GetAnimationOnIcon(int reel, int line, string animation) =>
            ActionPlans.Line.StartAnimationOnIcon(Engine, reel, line, animation);

        public AbstractIntervalAction StopAnimationOnIcon(int reel, int line, string animation) =>
            ActionPlans.Line.StopAnimationOnIcon(Engine, reel, line, animation);
    }
}
