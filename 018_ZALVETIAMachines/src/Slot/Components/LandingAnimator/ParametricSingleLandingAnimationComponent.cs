namespace ZALVETIA.Machines.Slot.Components.LandingAnimator
{
    /// <summary>Parametric landings (the minimum that wins and each reel's cap given) on the slot's only reel engine.</summary>
    public class ParametricSingleLandingAnimationComponent<T> : ParametricLandingAnimationComponent<T> where T : ParametricLandingAnimator
    {
        public ParametricSingleLandingAnimationComponent(bool playLandingAfterStopPressed, int numberOfSymbols,
            int[] numberOfSymbolsInColumns, params int[] iconsIds)
            : base(0, playLandingAfterStopPressed, numberOfSymbols, numberOfSymbolsInColumns, iconsIds)
        {
        }
    }
}
