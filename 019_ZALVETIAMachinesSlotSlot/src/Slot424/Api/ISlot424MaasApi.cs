/*
 * Slot424 server API contract: start game, spin, free spin and respin, each awaitable and
 * returning its own response DTO. Only spin takes a bet token; every play call takes a request
 * GUID string.
 */
using ZALVETIA.Machines.Slot.Slot.Slot424.Api.Dto.FreeSpins;
using ZALVETIA.Machines.Slot.Slot.Slot424.Api.Dto.ReSpin;
using ZALVETIA.Machines.Slot.Slot.Slot424.Api.Dto.Spin;
using ZALVETIA.Machines.Slot.Slot.Slot424.Api.Dto.StartGame;
using System.Threading.Tasks;

namespace ZALVETIA.Machines.Slot.Slot.Slot424.Api
{
    public interface ISlot424MaasApi
    {
        Task<Slot424MaasStartGameResponse> StartGameAsync();

        Task<Slot424MaasSpinResponse> SpinAsync(string betToken, string requestGuid);

        Task<Slot424MaasFreeSpinResponse> FreeSpinAsync(string requestGuid);

        Task<Slot424MaasReSpinResponse> ReSpinAsync(string requestGuid);
    }
}
