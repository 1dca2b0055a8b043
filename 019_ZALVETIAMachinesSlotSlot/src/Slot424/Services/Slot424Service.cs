/*
 * Wraps the game's remote API calls for starting a session and for paid, free and respin requests.
 * Only a paid spin needs a bet token, which is fetched from the bet service for the stake before
 * the spin is sent. Free spins and respins send just the request guid.
 */
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Maas.Api.Dto;
using ZALVETIA.Machines.Shared.Maas.Request;
using ZALVETIA.Machines.Shared.Maas.Services;
using ZALVETIA.Machines.Slot.Slot.Slot424.Api;
using ZALVETIA.Machines.Slot.Slot.Slot424.Api.Dto.FreeSpins;
using ZALVETIA.Machines.Slot.Slot.Slot424.Api.Dto.ReSpin;
using ZALVETIA.Machines.Slot.Slot.Slot424.Api.Dto.Spin;
using ZALVETIA.Machines.Slot.Slot.Slot424.Api.Dto.StartGame;


namespace ZALVETIA.Machines.Slot.Slot.Slot424.Services
{
    public class Slot424Service : ISlot424Service
    {
        private readonly ISlot424MaasApi _maasApi;
        private readonly IMaasBetService _betService;
        private readonly IRequestGuidManager _requestGuidManager;

        public Slot424Service(
            ISlot424MaasApi maasApi,
            IMaasBetService betService,
            IRequestGuidManager requestGuidManager)
        {
            _maasApi = maasApi;
            _betService = betService;
            _requestGuidManager = requestGuidManager;
        }

        public async Task<Slot424MaasStartGameResponse> StartGameAsync()
        {
            var startGame = await _maasApi.StartGameAsync().ConfigureAwait(false);
            // The bet list is attached to the start-game response after it arrives, so callers
            // receive both from one call.
            var betsResponse = await _betService.GetBetsWithCacheAsync(true);
            startGame.Bets = betsResponse;
            return startGame;
        }

        public async Task<Slot424MaasSpinResponse> SpinAsync(long spinBet, string requestGuid)
        {
            // The stake is exchanged for a token first, and the spin request carries the token
            // rather than the raw amount.
            var token = await _betService.GetBetTokenAsync(spinBet);
            return await _maasApi.SpinAsync(token, requestGuid);
        }

        public async Task<Slot424MaasFreeSpinResponse> FreeSpinAsync(string requestGuid)
        {
            return await _maasApi.FreeSpinAsync(requestGuid);
        }

        public async Task<Slot424MaasReSpinResponse> ReSpinAsync(string requestGuid)
        {
            return await _maasApi.ReSpinAsync(requestGuid);
        }
    }
}
