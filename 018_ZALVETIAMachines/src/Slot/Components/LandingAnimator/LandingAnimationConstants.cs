/*
 * Names the animation states used by landing animations as compile-time string constants inside an
 * internal struct.
 */
namespace ZALVETIA.Machines.Slot.Components.LandingAnimator
{
    internal struct LandingAnimationConstants
    {
        public const string AnimName = "anim";
        public const string RepeatedName = "repeated";
        public const string AnticipationName = "anticipation";
        public const string TransitionName = "transition";
    }
}
