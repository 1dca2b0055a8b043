/*
 * Passes the game's server calls straight to the MAAS API. The paid spin is the one exception: it
 * first trades the bet amount for a token from the bet service.
 */
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Maas.Services;
using ZALVETIA.Machines.Slot.Slot.Slot369.Api;
using ZALVETIA.Machines.Slot.Slot.Slot369.Api.Dto;

namespace ZALVETIA.Machines.Slot.Slot.Slot369.Services
{
    /// <summary>The machine's API with its bets: a spin's bet turned into its token.</summary>
    public class Slot369Service : ISlot369Service
    {
        private readonly ISlot369MaasApi _maasApi;
        private readonly IMaasBetService _betService;

        public Slot369Service(ISlot369MaasApi maasApi, IMaasBetService betService)
        {
            _maasApi = maasApi;
            _betService = betService;
        }

        public Task<Slot369MaasStartGameResponse> StartGameAsync() => _maasApi.StartGameAsync();

        /// <summary>
        /// The token is awaited before the spin request is built, so the spin always carries it. If
        /// getting the token throws, no spin request is sent.
        /// </summary>
        public async Task<Slot369MaasSpinResponse> SpinAsync(long spinBet, string requestGuid) =>
            await _maasApi.SpinAsync(await _betService.GetBetTokenAsync(spinBet), requestGuid);

        public Task<Slot369MaasSpinResponse> FreeSpinAsync(string requestGuid) => _maasApi.FreeSpinAsync(requestGuid);

        public Task<Slot369MaasSpinResponse> WheelSpinAsync(string requestGuid) => _maasApi.WheelSpinAsync(requestGuid);
    }
}
