using System.Threading.Tasks;
using ZALVETIA.Machines.Slot.Slot.Slot409.Api.Dto.FreeSpin;
using ZALVETIA.Machines.Slot.Slot.Slot409.Api.Dto.ReSpins;
using ZALVETIA.Machines.Slot.Slot.Slot409.Api.Dto.Spin;
using ZALVETIA.Machines.Slot.Slot.Slot409.Api.Dto.StartGame;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.Services
{
    /// <summary>
    /// The machine's server calls as its routes make them: a paid spin by its bet, the others by
    /// their request GUID.
    /// </summary>
    public interface ISlot409Service
    {
        Task<Slot409MaasStartGameResponse> StartGameAsync();

        Task<Slot409MaasSpinResponse> SpinAsync(long spinBet, string requestGuid);

        Task<Slot409MaasFreeSpinResponse> FreeSpinAsync(string requestGuid);

        Task<Slot409MaasReSpinResponse> ReSpinAsync(string requestGuid);
    }
}
