using ZALVETIA.Machines.Slot.Components.LandingAnimator;

namespace ZALVETIA.Machines.Slot.Slot.Slot367.Landing
{
    /// <summary>
    /// The slot's landing animators as one, as the composite runs them, but holding no reel back: each reel stops
    /// when its engine says, its landings played as it lands (the builders insert it after the landed icon component).
    /// </summary>
    public class Slot367CompositeLandingAnimatorComponentWithoutDelay : CompositeLandingAnimatorComponent, ILandingAnimator
    {
        public Slot367CompositeLandingAnimatorComponentWithoutDelay(ILandingAnimator[] landingAnimators) : base(landingAnimators)
        {
        }

        public new int GetDelayForReel(int engineIndex, int reelIndex)
        {
            return 0;
        }
    }
}
