using Evtero.Actions.Interval;
using ReelsEngine.BaseGame;
using ZALVETIA.Machines.Core;

namespace ZALVETIA.Machines.Shared.Slot.Actions.Icons
{
    /// <summary>
    /// Animates the icons of the machine's reel engine.
    /// </summary>
    public class IconAnimationProvider : IIconAnimationProvider
    {
        private readonly IReelEngine _reelEngine;

        public IconAnimationProvider(IReelEngine reelEngine)
        {
            _reelEngine = reelEngine;
        }

        public AbstractIntervalAction GetAnimationOnIcon(int reel, int line, string animation) =>
            ActionPlans.Line.StartAnimationOnIcon((ReelsEngine.ReelEngine)_reelEngine, reel, line, animation);

        public AbstractIntervalAction StopAnimationOnIcon(int reel, int line, string animation) =>
            ActionPlans.Line.StopAnimationOnIcon((ReelsEngine.ReelEngine)_reelEngine, reel, line, animation);
    }
}
