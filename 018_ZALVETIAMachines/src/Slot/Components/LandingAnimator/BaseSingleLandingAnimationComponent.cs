/*
 * Landings by animators of type T on reel engine 0 alone, the only engine a slot with a single
 * engine has.
 */
namespace ZALVETIA.Machines.Slot.Components.LandingAnimator
{
    /// <summary>Landings on the slot's only reel engine.</summary>
    public class BaseSingleLandingAnimationComponent<T> : BaseLandingAnimationComponent<T> where T : BaseLandingAnimator
    {
        public BaseSingleLandingAnimationComponent(bool playLandingAfterStopPressed, params int[] iconsIds)
            : base(0, playLandingAfterStopPressed, iconsIds)
        {
        }
    }
}
