using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.PersonalJackpotModule.Dto;

namespace ZALVETIA.Machines.Shared.Maas.Api.Dto.PersonalJackpot
{
    /// <summary>
    /// A start answer with the personal jackpots and their prize pools.
    /// </summary>
    public interface IPersonalJackpotStartGameResponse
    {
        PersonalJackpotConfigsDto PersonalJackpotConfigs { get; }

        PrizePoolsDto PrizePools { get; }
    }
}
