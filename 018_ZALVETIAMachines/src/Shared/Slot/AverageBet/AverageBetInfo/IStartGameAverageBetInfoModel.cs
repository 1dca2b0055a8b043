using ZALVETIA.Machines.Shared.Maas.Api.Dto;

namespace ZALVETIA.Machines.Shared.Slot.AverageBet.AverageBetInfo
{
    /// <summary>
    /// A machine's start-game model that carries the player's average bet, as the machines' modules hand it on.
    /// </summary>
    public interface IStartGameAverageBetInfoModel
    {
        AverageBetInfoModel AverageBetInfo { get; }
    }
}
