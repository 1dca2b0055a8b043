/*
 * Wraps the Slot421 MAAS API and adds the bet and request bookkeeping each call needs. Start game
 * fetches the game state and then attaches the bet list from the bet service. A spin first turns
 * the numeric bet into a bet token. A free spin passes the caller's request guid straight through.
 * A wheel spin creates its own request guid under the "wheel" key and runs the response through
 * the raw response processor before returning it.
 */
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Maas.Request;
using ZALVETIA.Machines.Shared.Maas.Response.Processing;
using ZALVETIA.Machines.Shared.Maas.Services;
using ZALVETIA.Machines.Slot.Slot.Slot421.Api;
using ZALVETIA.Machines.Slot.Slot.Slot421.Api.Dto.FreeSpins;
using ZALVETIA.Machines.Slot.Slot.Slot421.Api.Dto.Spin;
using ZALVETIA.Machines.Slot.Slot.Slot421.Api.Dto.StartGame;
using ZALVETIA.Machines.Slot.Slot.Slot421.Api.Dto.Wheel;

namespace ZALVETIA.Machines.Slot.Slot.Slot421.Services
{
    public class Slot421Service : ISlot421Service
    {
        private readonly ISlot421MaasApi _maasApi;
        private readonly IMaasBetService _betService;
        private readonly IRequestGuidManager _requestGuidManager;
        private readonly IRawResponseProcessor _rawResponseProcessor;

        public Slot421Service(ISlot421MaasApi maasApi, IMaasBetService betService, 
            IRequestGuidManager requestGuidManager, IRawResponseProcessor rawResponseProcessor)
        {
            _maasApi = maasApi;
            _betService = betService;
            _requestGuidManager = requestGuidManager;
            _rawResponseProcessor = rawResponseProcessor;
        }

        public async Task<Slot421MaasStartGameResponse> StartGameAsync()
        {
            // The game state is fetched first; the bet list below is fetched after it completes,
            // not in parallel.
            var response = await _maasApi.StartGameAsync().ConfigureAwait(false);
            
            var bet = await _betService.GetBetsWithCacheAsync(true);
            // The bet list overwrites whatever Bets the API response carried, so callers always
            // see the bet service's list.
            response.Bets = bet;

            return response;
        }

        public async Task<Slot421MaasSpinResponse> SpinAsync(long spinBet, string requestGuid)
        {
            // The API takes a bet token, not the raw bet amount, so the token lookup must finish
            // before the spin request is sent.
            var bet = await _betService.GetBetTokenAsync(spinBet);
            var response = await _maasApi.SpinAsync(bet, requestGuid);

            return response;
        }

        public Task<Slot421MaasFreeSpinResponse> FreeSpinAsync(string requestGuid)
        {
            return _maasApi.FreeSpinAsync(requestGuid);
        }

        public async Task<Slot421MaasWheelSpinResponse> WheelSpinAsync()
        {
            // Clearing the "wheel" entry first means GetOrCreate cannot hand back the guid left
            // over from an earlier wheel spin.
            _requestGuidManager.Clear("wheel");
            var requestGuid = _requestGuidManager.GetOrCreate("wheel").ToString();
            var response = await _maasApi.WheelSpinAsync(requestGuid);
            // The response is processed for the route named by Route.Next before it is returned,
            // so callers receive it only after that processing has run.
            _rawResponseProcessor.ProcessResponse(response.Route.Next, response);

            return response;
        }
    }
}
