using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.Slot.Slot142.Animations;

namespace ZALVETIA.Machines.Slot.Slot.Slot147.Animations
{
    /// <summary>Machine 147's scatter spins: its sibling 142's, the reels stopping with the landings of the animators given.</summary>
    internal class Slot147ScatterAnimationComponent : Slot142ScatterAnimationComponent
    {
        public Slot147ScatterAnimationComponent(ILandingAnimator[] landingAnimators) : base(landingAnimators)
        {
        }
    }
}
