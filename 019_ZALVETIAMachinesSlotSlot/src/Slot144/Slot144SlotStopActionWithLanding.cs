using System.Collections.Generic;
using System.Linq;
using ReelsEngine;
using ReelsEngine.BaseGame.Config;
using ZALVETIA.Machines.Slot.Actions.Stop;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;

namespace ZALVETIA.Machines.Slot.Slot.Slot144
{
    /// <summary>
    /// The sequential stop with landing animations (see its base) on which machines with several win icons on one reel
    /// count their anticipation: a reel counts at most maxWinIconsOnReel of the anticipated icons it holds.
    /// </summary>
    public class Slot144SlotStopActionWithLanding : SequentialAnticipatedSlotStopActionWithLandingAnimation
    {
        private readonly int _maxWinIconsOnReel;

        public Slot144SlotStopActionWithLanding(ReelEngine engine, List<List<int>> viewReels, ISpinConfig spinConfig,
            IAnticipationConfig anticipationConfig, IReelSoundModel sounds, IReelAnimationActivator anticipatorActivator,
            IList<ILandingAnimator> landingAnimators, int maxWinIconsOnReel, int engineIndex = 0)
            : base(engineIndex, engine, viewReels, spinConfig, anticipationConfig, sounds, anticipatorActivator, landingAnimators)
        {
            _maxWinIconsOnReel = maxWinIconsOnReel;
        }

        /// <summary>How many of the icons the reel holds, counted up to the most that one reel can add to a win.</summary>
        protected int IconsCount(List<int> reel, IEnumerable<int> icons)
        {
            return System.Math.Min(reel.Count(icons.Contains), _maxWinIconsOnReel);
        }
    }
}
