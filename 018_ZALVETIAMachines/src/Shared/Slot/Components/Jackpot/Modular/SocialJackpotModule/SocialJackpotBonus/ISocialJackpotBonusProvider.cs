using ZALVETIA.Machines.Shared.Maas.Model;

namespace ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.SocialJackpotModule.SocialJackpotBonus
{
    /// <summary>
    /// The social jackpots' bonus the machine's game service last gave (369's jackpot module registers its own).
    /// </summary>
    public interface ISocialJackpotBonusProvider
    {
        CommunalJackpotsBonusModel Bonus { get; }
    }
}
