/*
 * Matches ISlot421MaasApi in every response type; spin takes a long bet instead of a bet token,
 * and wheel spin takes no request GUID, while start and free spin keep the same parameters.
 */
using ZALVETIA.Machines.Slot.Slot.Slot421.Api.Dto.FreeSpins;
using ZALVETIA.Machines.Slot.Slot.Slot421.Api.Dto.Spin;
using ZALVETIA.Machines.Slot.Slot.Slot421.Api.Dto.StartGame;
using ZALVETIA.Machines.Slot.Slot.Slot421.Api.Dto.Wheel;
using System.Threading.Tasks;

namespace ZALVETIA.Machines.Slot.Slot.Slot421.Services
{
    public interface ISlot421Service
    {
        Task<Slot421MaasStartGameResponse> StartGameAsync();
        Task<Slot421MaasSpinResponse> SpinAsync(long spinBet, string requestGuid);
        Task<Slot421MaasFreeSpinResponse> FreeSpinAsync(string requestGuid);
        Task<Slot421MaasWheelSpinResponse> WheelSpinAsync();
    }
}
