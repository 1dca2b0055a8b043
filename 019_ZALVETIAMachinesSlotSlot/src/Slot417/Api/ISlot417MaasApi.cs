/*
 * Slot417 server API contract: start game, spin, free spin and respin, each awaitable and
 * returning its own response DTO. Only spin takes a bet token; every play call takes a request
 * GUID string.
 */
using ZALVETIA.Machines.Slot.Slot.Slot417.Api.Dto.FreeSpins;
using ZALVETIA.Machines.Slot.Slot.Slot417.Api.Dto.ReSpin;
using ZALVETIA.Machines.Slot.Slot.Slot417.Api.Dto.Spin;
using ZALVETIA.Machines.Slot.Slot.Slot417.Api.Dto.StartGame;
using System.Threading.Tasks;

namespace ZALVETIA.Machines.Slot.Slot.Slot417.Api
{
    public interface ISlot417MaasApi
    {
        Task<Slot417MaasStartGameResponse> StartGameAsync();

        Task<Slot417MaasSpinResponse> SpinAsync(string betToken, string requestGuid);

        Task<Slot417MaasFreeSpinResponse> FreeSpinAsync(string requestGuid);

        Task<Slot417MaasReSpinResponse> ReSpinAsync(string requestGuid);
    }
}
