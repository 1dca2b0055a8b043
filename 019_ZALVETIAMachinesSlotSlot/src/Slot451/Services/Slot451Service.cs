/*
 * Wraps the slot's remote API so that callers pass a bet amount or a request guid and receive
 * typed responses. Start game also attaches the bet list from the bet service. Spin first turns
 * the bet amount into a bet token and then sends the spin. Free spin, respin and mini game calls
 * forward directly, with no bet involved.
 */
using System.Threading.Tasks; 
using ZALVETIA.Machines.Shared.Maas.Api.Dto; 
using ZALVETIA.Machines.Shared.Maas.Request; 
using ZALVETIA.Machines.Shared.Maas.Services; 
using ZALVETIA.Machines.Slot.Slot.Slot451.Api; 
using ZALVETIA.Machines.Slot.Slot.Slot451.Api.Dto.FreeSpins; 
using ZALVETIA.Machines.Slot.Slot.Slot451.Api.Dto.MiniGame; 
using ZALVETIA.Machines.Slot.Slot.Slot451.Api.Dto.ReSpin; 
using ZALVETIA.Machines.Slot.Slot.Slot451.Api.Dto.Spin; 
using ZALVETIA.Machines.Slot.Slot.Slot451.Api.Dto.StartGame; 
 
namespace ZALVETIA.Machines.Slot.Slot.Slot451.Services 
{ 
    public class Slot451Service : ISlot451Service 
    { 
        private readonly ISlot451MaasApi _maasApi; 
        private readonly IMaasBetService _betService; 
        private readonly IRequestGuidManager _requestGuidManager; 
 
        public Slot451Service(ISlot451MaasApi maasApi, IMaasBetService betService, IRequestGuidManager requestGuidManager) 
        { 
            _maasApi = maasApi; 
            _betService = betService; 
            _requestGuidManager = requestGuidManager; 
        } 
 
        public async Task<Slot451MaasStartGameResponse> StartGameAsync() 
        { 
            // Because this await uses ConfigureAwait(false), fetching the bets and setting them on
            // the response may continue off the caller's synchronization context.
            var startGame = await _maasApi.StartGameAsync().ConfigureAwait(false); 
            var bets = await _betService.GetBetsWithCacheAsync(true); 
            startGame.Bets = bets; 
            return startGame; 
        } 
 
        public async Task<Slot451MaasSpinResponse> SpinAsync(long spinBet, string requestGuid) 
        { 
            // The spin request is sent only after the bet token is obtained. A failure in either
            // call propagates to the caller.
            var betToken = await _betService.GetBetTokenAsync(spinBet); 
            return await _maasApi.SpinAsync(betToken, requestGuid); 
        } 
 
        /// <summary>
        /// These forward the task unchanged, so any exception surfaces when the caller awaits it.
        /// </summary>
        public Task<Slot451MaasFreeSpinResponse> FreeSpinAsync(string requestGuid) => 
            _maasApi.FreeSpinAsync(requestGuid); 
 
        public Task<Slot451MaasReSpinResponse> ReSpinAsync(string requestGuid) => 
            _maasApi.ReSpinAsync(requestGuid); 
 
        public Task<Slot451MiniGameResponse> MiniGameAsync(string requestGuid, string choice) => 
            _maasApi.MiniGameAsync(requestGuid, choice); 
    } 
} 
