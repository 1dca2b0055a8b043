using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.Common.Model;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.PersonalJackpotModule.Model;

namespace ZALVETIA.Machines.Shared.Maas.Api.Model.PersonalJackpot
{
    /// <summary>
    /// A start model with the personal jackpots and their prize pools.
    /// </summary>
    public interface IPersonalJackpotStartGameModelResponse
    {
        MaasJackpots Jackpots { get; }

        PrizePoolsModel PrizePools { get; }
    }
}
