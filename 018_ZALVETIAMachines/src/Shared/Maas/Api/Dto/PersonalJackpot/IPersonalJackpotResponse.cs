using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.PersonalJackpotModule.Dto;

namespace ZALVETIA.Machines.Shared.Maas.Api.Dto.PersonalJackpot
{
    /// <summary>
    /// A route's answer with the personal jackpots it won.
    /// </summary>
    public interface IPersonalJackpotResponse
    {
        PersonalJackpotDto PersonalJackpot { get; }
    }
}
