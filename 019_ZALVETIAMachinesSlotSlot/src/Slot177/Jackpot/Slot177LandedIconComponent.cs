using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;

namespace ZALVETIA.Machines.Slot.Slot.Slot177.Jackpot
{
    /// <summary>
    /// Machine 177's jackpot icons' animations: besides the landing and those named, the jackpot panel's anticipation
    /// ("repeated", which the panel plays on the jackpot icons of a reel that can still bring a jackpot).
    /// </summary>
    internal class Slot177LandedIconComponent : LandedIconComponent
    {
        private const string PanelAnticipationAnimation = "repeated";

        public Slot177LandedIconComponent(IEnumerable<int> iconIds, string landingAnimationName, params string[] animationNames)
            : base(iconIds, new[] { landingAnimationName, PanelAnticipationAnimation }.Concat(animationNames ?? new string[0]).ToArray())
        {
        }
    }
}
