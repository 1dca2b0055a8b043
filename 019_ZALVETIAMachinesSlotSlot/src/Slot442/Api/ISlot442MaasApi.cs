/*
 * Slot442 server API contract: start game, spin, free spin and respin, each awaitable and
 * returning its own response DTO. Only spin takes a bet token; every play call takes a request
 * GUID string.
 */
using ZALVETIA.Machines.Slot.Slot.Slot442.Api.Dto.FreeSpins;
using ZALVETIA.Machines.Slot.Slot.Slot442.Api.Dto.ReSpin;
using ZALVETIA.Machines.Slot.Slot.Slot442.Api.Dto.Spin;
using ZALVETIA.Machines.Slot.Slot.Slot442.Api.Dto.StartGame;
using System.Threading.Tasks;

namespace ZALVETIA.Machines.Slot.Slot.Slot442.Api
{
    public interface ISlot442MaasApi
    {
        Task<Slot442MaasStartGameResponse> StartGameAsync();
        Task<Slot442MaasSpinResponse> SpinAsync(string betToken, string requestGuid);
        Task<Slot442MaasFreeSpinResponse> FreeSpinAsync(string requestGuid);
        Task<Slot442MaasReSpinResponse> ReSpinAsync(string requestGuid);
    }
}
