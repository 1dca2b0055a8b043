/*
 * Wraps the Slot455 game API calls and adds bet handling where a call needs it. Start-game
 * responses get the bet list attached, and spins send a bet token looked up from the chosen bet
 * amount. Free spins and re-spins pass the caller's request id straight through. Only the bonus
 * pick makes its own request id, through the request guid manager.
 */
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Maas.Request;
using ZALVETIA.Machines.Shared.Maas.Services;
using ZALVETIA.Machines.Slot.Slot.Slot455.Api;
using ZALVETIA.Machines.Slot.Slot.Slot455.Api.Dto.BonusGame;
using ZALVETIA.Machines.Slot.Slot.Slot455.Api.Dto.FreeSpins;
using ZALVETIA.Machines.Slot.Slot.Slot455.Api.Dto.ReSpin;
using ZALVETIA.Machines.Slot.Slot.Slot455.Api.Dto.Spin;
using ZALVETIA.Machines.Slot.Slot.Slot455.Api.Dto.StartGame;

namespace ZALVETIA.Machines.Slot.Slot.Slot455.Services
{
	public class Slot455Service : ISlot455Service
	{
		private readonly ISlot455MaasApi _maasApi;
		private readonly IMaasBetService _betService;
		private readonly IRequestGuidManager _requestGuidManager;

		public Slot455Service(ISlot455MaasApi maasApi, 
			IMaasBetService betService,
			IRequestGuidManager requestGuidManager)
		{
			_maasApi = maasApi;
			_betService = betService;
			_requestGuidManager = requestGuidManager;
		}


		public async Task<Slot455MaasStartGameResponse> StartGameAsync()
		{
			var startGame = await _maasApi.StartGameAsync().ConfigureAwait(false);

			var maasBets = await _betService.GetBetsWithCacheAsync(true);
			// The bets from the bet service replace whatever Bets the start-game response carried.
			startGame.Bets = maasBets;
			return startGame;
		}

		public async Task<Slot455MaasSpinResponse> SpinAsync(long spinBet, string requestGuid)
		{
			// Each spin first asks the bet service for the token that matches spinBet, and only
			// that token, not the amount, goes to the API.
			var spinToken = await _betService.GetBetTokenAsync(spinBet);
			return await _maasApi.SpinAsync(spinToken, requestGuid);
		}

		public async Task<Slot455MaasFreeSpinResponse> FreeSpinAsync(string requestGuid)
		{
			return await _maasApi.FreeSpinAsync(requestGuid);
		}

		public async Task<Slot455MaasReSpinResponse> ReSpinAsync(string requestGuid)
		{
			return await _maasApi.ReSpinAsync(requestGuid);
		}

		public async Task<Slot455BonusResponse> PlayBonusAsync(int pickId)
		{
			// The key is cleared before GetOrCreate, so the id used for this pick is obtained
			// after any earlier entry under "playBonusGame" has been removed.
			_requestGuidManager.Clear("playBonusGame");
			var requestGuid = _requestGuidManager.GetOrCreate("playBonusGame").ToString();
			return await _maasApi.PlayBonusAsync(pickId, requestGuid);
		}
	}
	
}
