using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.Slot.Slot142.Animations;

namespace ZALVETIA.Machines.Slot.Slot.Slot190.Animations
{
    /// <summary>
    /// A regular spin of every engine (the framework's win lines) whose engines stop one after another with their
    /// anticipation, each reel waiting for its icons' landing (142's regular spin).
    /// </summary>
    internal class Slot190RegularSpinAnimationComponent : Slot142RegularSpinAnimationComponent
    {
        public Slot190RegularSpinAnimationComponent(ILandingAnimator[] landingAnimators) : base(landingAnimators)
        {
        }
    }
}
