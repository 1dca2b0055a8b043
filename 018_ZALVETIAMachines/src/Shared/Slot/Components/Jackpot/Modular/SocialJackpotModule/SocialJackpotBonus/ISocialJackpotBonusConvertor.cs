using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Maas.Api.Dto;
using ZALVETIA.Machines.Shared.Maas.Model;

namespace ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.SocialJackpotModule.SocialJackpotBonus
{
    /// <summary>
    /// Reads the start answer's communal jackpots' bonus (SocialJackpotBonusProvider).
    /// </summary>
    public interface ISocialJackpotBonusConvertor : IProvider<CommunalJackpotsBonusMessage, CommunalJackpotsBonusModel>
    {
    }
}
