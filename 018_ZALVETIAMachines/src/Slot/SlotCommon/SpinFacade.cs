/*
 * Sends a slot's start, state and spin requests to the game service. A spin takes its bet and
 * lines from the feature manager, runs through the request facade's SafeCall, is post-processed,
 * stored in the response wrapper when one is present and converted to the reels engine's
 * SpinResponse. The generic subclass changes only the result type the service reads.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common.API.Model.Machine;
using Slots.Common.Machines;
using Slots.Common.Network.ApiRequests;
using Slots.Common.Plugin;
using ZALVETIA.Machines.Managers;
using ZALVETIA.Machines.Slot.CheatArea;
using StartGameResponse = Slots.Common.API.Model.Machine.StartGameResponse;

namespace ZALVETIA.Machines.Slot.SlotCommon
{
    /// <summary>
    /// A slot's server calls: start, state and spins on the current bet. A spin's result is kept by the
    /// response wrapper and given to the reels engine converted.
    /// </summary>
    public class SpinFacade
    {
        /// <summary>
        /// Wraps spin requests only; start and state calls reach the game service directly.
        /// </summary>
        private readonly IRequestFacade _requestFacade;
        private readonly IGameService _gameService;
        private readonly ResponseConverter _converter;
        /// <summary>
        /// Null when the two-argument constructor is used; spins then store nothing.
        /// </summary>
        private readonly ResponseWrapper _responseWrapper;

        public SpinFacade(IRequestFacade requestFacade, IGameService gameService)
            : this(requestFacade, gameService, null, null)
        {
        }

        public SpinFacade(IRequestFacade requestFacade, IGameService gameService, ResponseConverter converter,
            ResponseWrapper responseWrapper)
        {
            _requestFacade = requestFacade;
            _gameService = gameService;
            _converter = converter;
            _responseWrapper = responseWrapper;
        }

        /// <summary>
        /// Skips SafeCall; the token goes straight to the service.
        /// </summary>
        public Task<StartGameResponse> StartGameAsync(int subGameId, CancellationToken token = default)
        {
            return _gameService.StartGameAsync(subGameId, token);
        }

        /// <summary>
        /// Takes no cancellation token and also skips SafeCall.
        /// </summary>
        public Task<StartGameResponse> StateAsync(int subGameId)
        {
            return _gameService.StateAsync(subGameId);
        }

        public Task<SpinResponse> SpinAsync(GameFeatureManager featureManager, int subGameId, AbstractCheatArea cheatArea,
            CancellationToken token)
        {
            // Same spin, with no multiplier data and no post-processing.
            return SpinAsync(featureManager, subGameId, cheatArea, null, token);
        }

        /// <summary>Spins on the manager's bet and lines with the cheat chosen in the cheat area, if any.</summary>
        public async Task<SpinResponse> SpinAsync(GameFeatureManager featureManager, int subGameId, AbstractCheatArea cheatArea,
            MultiplierData multiplierData, CancellationToken token, Action<SpinGameResponse> responsePostProcess = null)
        {
            // LinesCount is sent as lines, BetId as bet id, FeatureValue as bet value; with no
            // cheat area, or no last cheat, Cheat.None is sent.
            var response = await SpinOldAsync(featureManager, featureManager.LinesCount, featureManager.BetId,
                featureManager.FeatureValue, subGameId, multiplierData, token, cheatArea?.LastCheat ?? ApiRequest.Cheat.None);
            // Runs before the wrapper stores the response and before conversion, so changes it
            // makes on that object reach both.
            responsePostProcess?.Invoke(response);
            if (_responseWrapper != null)
            {
                // Replaces the previous spin's stored result and response.
                _responseWrapper.SpinResult = response.spinResult;
                _responseWrapper.SpinGameResponse = response;
            }
            return _converter.Convert<SpinGameResponse, SpinResponse>(response);
        }

        /// <summary>The spin request itself, answered as the server sends it.</summary>
        public Task<SpinGameResponse> SpinOldAsync(GameFeatureManager featureManager, int linesCount, int betId, long betValue,
            int subGameId, MultiplierData multiplierData, CancellationToken token, ApiRequest.Cheat cheat)
        {
            // The token goes to SafeCall, not to the service request; the lambda reorders the
            // arguments to the service's order (bet id, bet value, lines).
            return _requestFacade.SafeCall(
                () => RequestSpinAsync(subGameId, betId, betValue, linesCount, multiplierData, cheat), token);
        }

        /// <summary>
        /// The one step subclasses override to pick the result type the service reads; here the
        /// base SpinResult.
        /// </summary>
        protected virtual Task<SpinGameResponse> RequestSpinAsync(int subGameId, int betId, long betValue, int linesCount,
            MultiplierData multiplierData, ApiRequest.Cheat cheat)
        {
            return _gameService.SpinAsync<SpinResult>(subGameId, betId, betValue, linesCount, multiplierData, cheat);
        }
    }

    /// <summary>A slot's server calls whose spin results are read as the slot's own result type.</summary>
    public class SpinFacade<TSpinResult> : SpinFacade where TSpinResult : SpinResult
    {
        /// <summary>
        /// Its own reference to the service, as the base field is private.
        /// </summary>
        private readonly IGameService _gameService;

        public SpinFacade(IRequestFacade requestFacade, IGameService gameService, ResponseConverter converter,
            ResponseWrapper responseWrapper)
            : base(requestFacade, gameService, converter, responseWrapper)
        {
            _gameService = gameService;
        }

        /// <summary>
        /// Same request read as TSpinResult; the rest of the spin path is inherited.
        /// </summary>
        protected override Task<SpinGameResponse> RequestSpinAsync(int subGameId, int betId, long betValue, int linesCount,
            MultiplierData multiplierData, ApiRequest.Cheat cheat)
        {
            return _gameService.SpinAsync<TSpinResult>(subGameId, betId, betValue, linesCount, multiplierData, cheat);
        }
    }
}
