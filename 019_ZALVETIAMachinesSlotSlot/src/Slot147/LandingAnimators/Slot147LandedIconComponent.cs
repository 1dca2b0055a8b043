using System.Collections.Generic;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;

namespace ZALVETIA.Machines.Slot.Slot.Slot147.LandingAnimators
{
    /// <summary>
    /// Machine 147's landed icons: the icons given play their landing (the first name) as they land, and keep the
    /// other animations given (its wild reel's and its scatters' jackpot) among their own.
    /// </summary>
    internal class Slot147LandedIconComponent : LandedIconComponent
    {
        public Slot147LandedIconComponent(List<int> iconIds, string landingAnimationName, params string[] animationNames)
            : base(iconIds, landingAnimationName, animationNames)
        {
        }
    }
}
