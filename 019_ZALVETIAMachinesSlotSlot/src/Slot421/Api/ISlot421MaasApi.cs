/*
 * Slot421 server API contract: start game, spin, free spin and wheel spin, each awaitable with its
 * own response DTO. Only spin takes a bet token, and all three play calls take a request GUID
 * string.
 */
using ZALVETIA.Machines.Slot.Slot.Slot421.Api.Dto.FreeSpins;
using ZALVETIA.Machines.Slot.Slot.Slot421.Api.Dto.Spin;
using ZALVETIA.Machines.Slot.Slot.Slot421.Api.Dto.StartGame;
using ZALVETIA.Machines.Slot.Slot.Slot421.Api.Dto.Wheel;
using System.Threading.Tasks;

namespace ZALVETIA.Machines.Slot.Slot.Slot421.Api
{
    public interface ISlot421MaasApi
    {
        Task<Slot421MaasStartGameResponse> StartGameAsync();
        Task<Slot421MaasSpinResponse> SpinAsync(string betToken, string requestGuid);
        Task<Slot421MaasFreeSpinResponse> FreeSpinAsync(string requestGuid);
        Task<Slot421MaasWheelSpinResponse> WheelSpinAsync(string requestGuid);
    }
}
