/*
 * Slot450 server API contract: start game, spin, free spin and wheel spin, each awaitable; wheel
 * spin returns Slot450WheelResponse. Only spin takes a bet token, and every play call takes a
 * request GUID string.
 */
using ZALVETIA.Machines.Slot.Slot.Slot450.Api.Dto.FreeSpins;
using ZALVETIA.Machines.Slot.Slot.Slot450.Api.Dto.Spin;
using ZALVETIA.Machines.Slot.Slot.Slot450.Api.Dto.StartGame;
using ZALVETIA.Machines.Slot.Slot.Slot450.Api.Dto.Wheel;
using System.Threading.Tasks;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Api
{
    public interface ISlot450MaasApi
    {
        Task<Slot450MaasStartGameResponse> StartGameAsync();

        Task<Slot450MaasSpinResponse> SpinAsync(string betToken, string requestGuid);

        Task<Slot450MaasFreeSpinResponse> FreeSpinAsync(string requestGuid);

        Task<Slot450WheelResponse> WheelSpinAsync(string requestGuid);
    }
}
