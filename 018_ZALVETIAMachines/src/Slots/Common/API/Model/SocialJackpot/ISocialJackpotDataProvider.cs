using ZALVETIA.Machines.Shared.Slot.Components.Jackpot;

namespace Slots.Common.API.Model.SocialJackpot
{
    /// <summary>The social jackpots' pools, as the machine's panel shows them.</summary>
    public interface ISocialJackpotDataProvider
    {
        long GetValue(NamedJackpot jackpot);
    }
}
