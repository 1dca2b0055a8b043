/*
 * Slot451 server API contract: start game, spin, free spin, respin and mini game, each awaitable
 * with its own response DTO. Only spin takes a bet token; every play call takes a request GUID
 * string, and the mini game also takes a choice string after it.
 */
using ZALVETIA.Machines.Slot.Slot.Slot451.Api.Dto.FreeSpins;
using ZALVETIA.Machines.Slot.Slot.Slot451.Api.Dto.MiniGame;
using ZALVETIA.Machines.Slot.Slot.Slot451.Api.Dto.ReSpin;
using ZALVETIA.Machines.Slot.Slot.Slot451.Api.Dto.Spin;
using ZALVETIA.Machines.Slot.Slot.Slot451.Api.Dto.StartGame;
using System.Threading.Tasks;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.Api
{
    public interface ISlot451MaasApi
    {
        Task<Slot451MaasStartGameResponse> StartGameAsync();

        Task<Slot451MaasSpinResponse> SpinAsync(string betToken, string requestGuid);

        Task<Slot451MaasFreeSpinResponse> FreeSpinAsync(string requestGuid);

        Task<Slot451MaasReSpinResponse> ReSpinAsync(string requestGuid);

        Task<Slot451MiniGameResponse> MiniGameAsync(string requestGuid, string choice);
    }
}
