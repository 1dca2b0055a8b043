/*
 * Forwards Slot384's game calls to its MAAS API and handles bets on the way. The start answer gets
 * its bet list from the bet service. A spin's bet amount is first turned into a bet token by that
 * service before the spin is sent. Free spins and the free spin mode choice pass straight through
 * with only the request guid.
 */
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Maas.Services;
using ZALVETIA.Machines.Slot.Slot.Slot384.Api;
using ZALVETIA.Machines.Slot.Slot.Slot384.Api.Dto.FreeSpins;
using ZALVETIA.Machines.Slot.Slot.Slot384.Api.Dto.Spin;
using ZALVETIA.Machines.Slot.Slot.Slot424.Api.Dto.StartGame;

namespace ZALVETIA.Machines.Slot.Slot.Slot384.Services
{
    /// <summary>
    /// Slot384's server calls as its routes ask them (424's form): the start with the bets, a spin at its bet's
    /// token, a free spin and the mode's choice.
    /// </summary>
    public interface ISlot384Service
    {
        Task<Slot424MaasStartGameResponse> StartGameAsync();

        Task<Slot384MaasSpinResponse> SpinAsync(long spinBet, string requestGuid);

        Task<Slot384MaasFreeSpinResponse> FreeSpinAsync(string requestGuid);

        Task<Slot384MaasSelectFreeSpinModeResponse> SelectFreeSpinModeAsync(int freeSpinsModeId, string requestGuid);
    }

    public class Slot384Service : ISlot384Service
    {
        private readonly ISlot384MaasApi _maasApi;
        private readonly IMaasBetService _betService;

        public Slot384Service(ISlot384MaasApi maasApi, IMaasBetService betService)
        {
            _maasApi = maasApi;
            _betService = betService;
        }

        public async Task<Slot424MaasStartGameResponse> StartGameAsync()
        {
            var startGame = await _maasApi.StartGameAsync().ConfigureAwait(false);
            // The start answer's Bets are replaced by the bet service's list, so callers see that
            // list rather than whatever the server's start answer held.
            startGame.Bets = await _betService.GetBetsWithCacheAsync(true);
            return startGame;
        }

        public async Task<Slot384MaasSpinResponse> SpinAsync(long spinBet, string requestGuid)
        {
            // The bet token for spinBet is awaited first, and only then is the spin sent with it
            // and the same request guid, so a failing token lookup sends no spin.
            return await _maasApi.SpinAsync(await _betService.GetBetTokenAsync(spinBet), requestGuid);
        }

        public Task<Slot384MaasFreeSpinResponse> FreeSpinAsync(string requestGuid)
        {
            // No bet is involved here, so the API's task is returned as it is, without awaiting.
            return _maasApi.FreeSpinAsync(requestGuid);
        }

        public Task<Slot384MaasSelectFreeSpinModeResponse> SelectFreeSpinModeAsync(int freeSpinsModeId, string requestGuid)
        {
            return _maasApi.SelectFreeSpinModeAsync(freeSpinsModeId, requestGuid);
        }
    }
}
