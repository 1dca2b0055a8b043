namespace ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.SocialJackpotModule.Logic
{
    /// <summary>The bet a social jackpot counts a spin at.</summary>
    public interface ISocialJackpotMaxBetLogicProvider
    {
        long GetBet(long currentBet);
    }
}
