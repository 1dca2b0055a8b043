/*
 * Matches ISlot450MaasApi in every response type; spin takes a long bet instead of a bet token,
 * and wheel spin takes no request GUID, while start and free spin keep the same parameters.
 */
using ZALVETIA.Machines.Slot.Slot.Slot450.Api.Dto.FreeSpins;
using ZALVETIA.Machines.Slot.Slot.Slot450.Api.Dto.Spin;
using ZALVETIA.Machines.Slot.Slot.Slot450.Api.Dto.StartGame;
using ZALVETIA.Machines.Slot.Slot.Slot450.Api.Dto.Wheel;
using System.Threading.Tasks;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Services
{
    public interface ISlot450Service
    {
        Task<Slot450MaasStartGameResponse> StartGameAsync();

        Task<Slot450MaasSpinResponse> SpinAsync(long spinBet, string requestGuid);

        Task<Slot450MaasFreeSpinResponse> FreeSpinAsync(string requestGuid);

        Task<Slot450WheelResponse> WheelSpinAsync();
    }
}
