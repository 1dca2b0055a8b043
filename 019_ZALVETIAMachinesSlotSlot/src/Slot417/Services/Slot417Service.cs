/*
 * Calls the Slot417 server API for start game, spin, free spin and re-spin. Each call catches
 * RequestAbortedException, awaits the something-went-wrong popup on the current stage, and then
 * throws OperationCanceledException, so callers see a cancellation instead of the abort. Other
 * exceptions pass through unchanged. Start game also replaces the response's bets with the bet
 * service's list, and spin first exchanges the bet amount for a bet token.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot417.Services
{
    using System;
    using System.Threading.Tasks;
    using ZALVETIA.Machines.Shared.Maas.Services;
    using ZALVETIA.Machines.Shared.Popups.SomethingWentWrong;
    using ZALVETIA.Machines.Shared.Popups;
    using ZALVETIA.Machines.Slot.Slot.Slot417.Api;
    using ZALVETIA.Machines.Slot.Slot.Slot417.Api.Dto.FreeSpins;
    using ZALVETIA.Machines.Slot.Slot.Slot417.Api.Dto.ReSpin;
    using ZALVETIA.Machines.Slot.Slot.Slot417.Api.Dto.Spin;
    using ZALVETIA.Machines.Slot.Slot.Slot417.Api.Dto.StartGame;
    using Evtero;
    using Slots.Common.BlockingAction;
    using Slots.Common.Exceptions;
    using Slots.Common.StagesBase;

    public class Slot417Service : ISlot417Service
    {
        private readonly ISlot417MaasApi _maasApi;
        private readonly IMaasBetService _betService;
        private readonly IMachineOpenPopupManager _openPopupManager;
        private readonly IStageHolder _stageHolder;

        public Slot417Service(
            ISlot417MaasApi maasApi,
            IMaasBetService betService,
            IMachineOpenPopupManager openPopupManager,
            IStageHolder stageHolder)
        {
            _maasApi = maasApi;
            _betService = betService;
            _openPopupManager = openPopupManager;
            _stageHolder = stageHolder;
        }

        public async Task<Slot417MaasStartGameResponse> StartGameAsync()
        {
            try
            {
                var res = await _maasApi.StartGameAsync();
                // The bets are fetched after the start-game call returns, and they overwrite
                // whatever Bets the server response held.
                var bets = await _betService.GetBetsWithCacheAsync(true);
                res.Bets = bets;
                return res;
            }
            catch (RequestAbortedException)
            {
                await OpenPopupAsync();
                // The cancellation is thrown only after the popup task completes, and it carries
                // no inner exception.
                throw new OperationCanceledException();
            }
        }

        public async Task<Slot417MaasSpinResponse> SpinAsync(long spinBet, string requestGuid)
        {
            try
            {
                // A token is requested for every spin from its bet amount, and the server receives
                // that token and the request guid rather than the raw bet.
                var token = await _betService.GetBetTokenAsync(spinBet);
                return await _maasApi.SpinAsync(token, requestGuid);
            }
            catch (RequestAbortedException)
            {
                await OpenPopupAsync();
                throw new OperationCanceledException();
            }
        }

        public async Task<Slot417MaasFreeSpinResponse> FreeSpinAsync(string requestGuid)
        {
            try
            {
                // Free spins and re-spins need no bet token, only the request guid.
                return await _maasApi.FreeSpinAsync(requestGuid);
            }
            catch (RequestAbortedException)
            {
                await OpenPopupAsync();
                throw new OperationCanceledException();
            }
        }

        public async Task<Slot417MaasReSpinResponse> ReSpinAsync(string requestGuid)
        {
            try
            {
                return await _maasApi.ReSpinAsync(requestGuid);
            }
            catch (RequestAbortedException)
            {
                await OpenPopupAsync();
                throw new OperationCanceledException();
            }
        }

        private Task OpenPopupAsync()
        {
            // The popup runs on the current stage's cancellation token, uses the blocking-action
            // Stop command, hides the game logo and gives Timer as its closing source.
            return _openPopupManager.OpenPopupAsync<SlotSomethingWentWrongPopupController, Unit, Unit>(
                Unit.Nothing,
                _stageHolder.CurrentStage.StageCancellationToken,
                BlockingActionCommandType.Stop,
                hideGameLogo: true,
                closingSource: BlockingActionSource.Timer);
        }
    }
}
