using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.Slot.Slot142.Animations;

namespace ZALVETIA.Machines.Slot.Slot.Slot147.Animations
{
    /// <summary>Machine 147's bonus spins: its sibling 142's, the reels stopping with the landings of the animators given.</summary>
    internal class Slot147BonusAnimationComponent : Slot142BonusAnimationComponent
    {
        public Slot147BonusAnimationComponent(ILandingAnimator[] landingAnimators) : base(landingAnimators)
        {
        }
    }
}
