/*
 * Slot455 server API contract: start game, spin, free spin, respin and bonus, each awaitable with
 * its own response DTO. Only spin takes a bet token; every play call takes a request GUID string,
 * and the bonus takes an integer pick id before it.
 */
using ZALVETIA.Machines.Slot.Slot.Slot455.Api.Dto.BonusGame;
using ZALVETIA.Machines.Slot.Slot.Slot455.Api.Dto.FreeSpins;
using ZALVETIA.Machines.Slot.Slot.Slot455.Api.Dto.ReSpin;
using ZALVETIA.Machines.Slot.Slot.Slot455.Api.Dto.Spin;
using ZALVETIA.Machines.Slot.Slot.Slot455.Api.Dto.StartGame;
using System.Threading.Tasks;

namespace ZALVETIA.Machines.Slot.Slot.Slot455.Api
{
    public interface ISlot455MaasApi
    {
        Task<Slot455MaasStartGameResponse> StartGameAsync();

        Task<Slot455MaasSpinResponse> SpinAsync(string betToken, string requestGuid);

        Task<Slot455MaasFreeSpinResponse> FreeSpinAsync(string requestGuid);

        Task<Slot455MaasReSpinResponse> ReSpinAsync(string requestGuid);

        Task<Slot455BonusResponse> PlayBonusAsync(int pickId, string requestGuid);
    }
}
