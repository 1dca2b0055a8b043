/*
 * Matches ISlot442MaasApi method for method and in every response type, except that spin takes a
 * long bet value instead of a bet token; start, free spin and respin keep the same parameters.
 */
using ZALVETIA.Machines.Slot.Slot.Slot442.Api.Dto.FreeSpins;
using ZALVETIA.Machines.Slot.Slot.Slot442.Api.Dto.ReSpin;
using ZALVETIA.Machines.Slot.Slot.Slot442.Api.Dto.Spin;
using ZALVETIA.Machines.Slot.Slot.Slot442.Api.Dto.StartGame;
using System.Threading.Tasks;

namespace ZALVETIA.Machines.Slot.Slot.Slot442.Services
{
    public interface ISlot442Service
    {
        Task<Slot442MaasStartGameResponse> StartGameAsync();
        Task<Slot442MaasSpinResponse> SpinAsync(long spinBet, string requestGuid);
        Task<Slot442MaasFreeSpinResponse> FreeSpinAsync(string requestGuid);
        Task<Slot442MaasReSpinResponse> ReSpinAsync(string requestGuid);
    }
}
