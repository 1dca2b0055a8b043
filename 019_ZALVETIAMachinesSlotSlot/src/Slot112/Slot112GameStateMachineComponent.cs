/*
 * Creates this slot's game state machine and sends the respin server requests it needs. The
 * component builds a Slot112GameStateMachine over the frame pulse, with itself as the spin
 * requestor, then initializes it and publishes it on the game environment. Slot112RespinRequestor
 * is a separate helper. Its Initialize must be called first, because that builds the SpinFacade
 * which DoRespinRequest spins through.
 */
using System;
using System.Threading.Tasks;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.MultiEngine;
using ReelsEngine.BaseGame.ReelNetAPI;
using ZALVETIA.Machines.Slot.SlotCommon;
using Slots.Common.API.Model.Machine;
using Slots.Common.Machines;
using System.Threading;
using ZALVETIA.Machines.Managers;
using ZALVETIA.Machines.Slot.Footer;
using ReelsEngine.BaseGame.GameStateMachine.Events;
using Slots.Common.Plugin;
using Slots.Common.Plugin.Model;
using Slots.Common;

namespace ZALVETIA.Machines.Slot.Slot.Slot112 {
    internal class Slot112GameStateMachineComponent : MultiEngineGameStateMachineComponent {

        public Slot112GameStateMachineComponent() : base(4) {
        }
       
        protected override void CreateGameStateMachine() {
            _gameStateMachine = new Slot112GameStateMachine<SpinResponse>(_framePulse, this);
            // Initialize runs before the machine is published, so components that read it from the
            // environment get a machine that is already initialized.
            _gameStateMachine.Initialize();
            _gameEnvironment.AbstractGameStateMachine = _gameStateMachine;
        }

    }

    internal class Slot112RespinRequestor {

        private readonly PluginFeatures _pluginFeatures;
        private readonly IRequestFacade _requestFacade;
        private readonly IGameService _gameService;
        private readonly GameInfo _gameInfo;
        private readonly ReelsEngine.BaseGame.ReelNetAPI.ResponseConverter _responseConverter;
        /// <summary>
        /// Its token is passed to every spin, so cancelling this source ends any pending respin
        /// request.
        /// </summary>
        private readonly CancellationTokenSource _cancellationTokenSource;

        private GameFeatureManager _gameFeatureManager;
        private ResponseWrapper _responseWrapper;

        private SpinFacade _spinFacade;

        public Slot112RespinRequestor(PluginFeatures pluginFeatures, IRequestFacade requestFacade, IGameService gameService, GameInfo gameInfo, ReelsEngine.BaseGame.ReelNetAPI.ResponseConverter responseConverter, CancellationTokenSource cancellationTokenSource) {
            _pluginFeatures = pluginFeatures;
            _requestFacade = requestFacade;
            _gameService = gameService;
            _gameInfo = gameInfo;
            _responseConverter = responseConverter;
            _cancellationTokenSource = cancellationTokenSource;
        }

        public void Initialize(GameFeatureManager gameFeatureManager, ResponseWrapper responseWrapper) {
            _gameFeatureManager = gameFeatureManager;
            _responseWrapper = responseWrapper;
            _spinFacade = new SpinFacade(_requestFacade, _gameService, _responseConverter, _responseWrapper);
        }

        public async Task<SpinResponse> DoRespinRequest() {
            try {
                // The spin uses the game sub type id from GameInfo. A cancelled request surfaces
                // as OperationCanceledException and is turned into a null result, so callers
                // receive null instead of an exception.
                var response = await _spinFacade.SpinAsync(_gameFeatureManager, _gameInfo.gameSubTypeId, null, _cancellationTokenSource.Token);
                return response;
            } catch (OperationCanceledException) {
                return null;
            }
        }

    }

}
