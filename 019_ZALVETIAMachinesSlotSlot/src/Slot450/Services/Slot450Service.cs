/*
 * Thin service over the Slot450 API that supplies the data each call needs. Starting a game
 * attaches the cached bet list to the response. A spin turns the bet amount into a bet token
 * before calling the API, and a free spin passes the request guid straight through. A wheel spin
 * makes its own request guid under the "wheel" key and runs the response through the raw response
 * processor before returning it. Only the API call in StartGameAsync uses ConfigureAwait(false).
 */
using ZALVETIA.Machines.Core.BaseGame;
using ZALVETIA.Machines.Shared.Maas.Request;
using ZALVETIA.Machines.Shared.Maas.Response.Processing;
using ZALVETIA.Machines.Shared.Maas.Services;
using ZALVETIA.Machines.Slot.Slot.Slot450.Api;
using System.Threading.Tasks;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Services
{
    public class Slot450Service : ISlot450Service
    {
        private readonly ISlot450MaasApi _maasApi;
        private readonly IMaasBetService _betService;
        private readonly IRequestGuidManager _requestGuidManager;
        private readonly IRawResponseProcessor _rawResponseProcessor;

        public Slot450Service(
            ISlot450MaasApi maasApi,
            IMaasBetService betService,
            IRequestGuidManager requestGuidManager,
            IRawResponseProcessor rawResponseProcessor)
        {
            _maasApi = maasApi;
            _betService = betService;
            _requestGuidManager = requestGuidManager;
            _rawResponseProcessor = rawResponseProcessor;
        }
        
        public async Task<Api.Dto.StartGame.Slot450MaasStartGameResponse> StartGameAsync()
        {
            var response = await _maasApi.StartGameAsync().ConfigureAwait(false);
            var bets = await _betService.GetBetsWithCacheAsync(true);
            response.Bets = bets;
            
            return response;
        }

        public async Task<Api.Dto.Spin.Slot450MaasSpinResponse> SpinAsync(long spinBet, string requestGuid)
        {
            var betToken = await _betService.GetBetTokenAsync(spinBet);
            return await _maasApi.SpinAsync(betToken, requestGuid);
        }

        public async Task<Api.Dto.FreeSpins.Slot450MaasFreeSpinResponse> FreeSpinAsync(string requestGuid)
        {
            return await _maasApi.FreeSpinAsync(requestGuid);
        }

        
        public async Task<Api.Dto.Wheel.Slot450WheelResponse> WheelSpinAsync()
        {
            const string wheelKey = "wheel";
            // Clear runs first, so GetOrCreate works on an emptied "wheel" entry instead of one
            // left from an earlier wheel spin.
            _requestGuidManager.Clear(wheelKey);
            
            var requestGuid = _requestGuidManager.GetOrCreate(wheelKey).ToString();
            
            var response = await _maasApi.WheelSpinAsync(requestGuid);
            
            // The processor receives the response's Route.Next along with the whole response, and
            // the caller then gets back that same response object.
            _rawResponseProcessor.ProcessResponse(response.Route.Next, response);
            
            return response;
        }
    }
}
