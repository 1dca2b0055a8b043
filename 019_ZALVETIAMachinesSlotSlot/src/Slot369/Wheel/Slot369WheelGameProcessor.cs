/*
 * Plays one wheel round. It puts the footer into its busy state and starts the character's and the
 * social jackpot's anticipation. Then it requests the wheel through the spin requestor and pushes
 * the answer into the shared response holder. It reads the wheel result from the spin model
 * provider, then shows the wheel, spins it to the answer's sector, hands the result to the result
 * processor and hides the wheel. Any failure other than cancellation goes to the slot error
 * handler. The finally block always returns the anticipation, the character and the footer to
 * idle.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Evtero;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.SocialJackpotModule.Animation.Anticipation;
using ZALVETIA.Machines.Shared.Slot.ErrorHandling;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.Scene;
using ZALVETIA.Machines.Slot.Slot.Slot369.Api.Model;
using ZALVETIA.Machines.Slot.Slot.Slot369.Config;
using ZALVETIA.Machines.Slot.Slot.Slot369.Services;
using ZALVETIA.Machines.Slot.Slot.Slot369.Wheel.Character;

namespace ZALVETIA.Machines.Slot.Slot.Slot369.Wheel
{
    /// <summary>
    /// The wheel's game: with the footer busy and the character and the social jackpot anticipating, the wheel's route is
    /// asked (the spin requestor takes the answer's next route), its response kept as the current one, the wheel shown,
    /// spun to the answer's sector, the sector handled and the wheel hidden; a failure goes to the error handler.
    /// </summary>
    public class Slot369WheelGameProcessor
    {
        private readonly Slot369WheelControllerFacade _wheelController;
        private readonly ISlot369Service _gameService;
        private readonly Slot369WheelGameResultProcessor _resultProcessor;
        private readonly IFramePulse _framePulse;
        private readonly Slot369WheelConfig _wheelConfig;
        private readonly ISpinStopFooter _footer;
        private readonly ISocialJackpotItemAnticipationController _anticipationController;
        private readonly SlotErrorHandler _errorHandler;
        private readonly ISpinRequestor<SpinResponse> _spinRequester;
        private readonly ResponseHolder<SpinResponse> _responseHolder;
        private readonly IResponseProvider<Slot369MaasSpinModel> _spinModel;
        private readonly Slot369WheelCharacterControlWrapper _character;

        public Slot369WheelGameProcessor(Slot369WheelControllerFacade wheelController, ISlot369Service gameService,
            Slot369WheelGameResultProcessor resultProcessor, IFramePulse framePulse, Slot369WheelConfig wheelConfig,
            ISpinStopFooter footer, ISocialJackpotItemAnticipationController anticipationController, ISlotSceneProvider sceneProvider,
            SlotErrorHandler errorHandler, ISpinRequestor<SpinResponse> spinRequester, ResponseHolder<SpinResponse> responseHolder,
            IResponseProvider<Slot369MaasSpinModel> spinModel)
        {
            _wheelController = wheelController;
            _gameService = gameService;
            _resultProcessor = resultProcessor;
            _framePulse = framePulse;
            _wheelConfig = wheelConfig;
            _footer = footer;
            _anticipationController = anticipationController;
            _errorHandler = errorHandler;
            _spinRequester = spinRequester;
            _responseHolder = responseHolder;
            _spinModel = spinModel;
            // This calls a virtual method from the constructor. A subclass override therefore runs
            // before the subclass's own constructor body and must not depend on that subclass's
            // fields.
            _character = GetWheelCharacterControlWrapper(sceneProvider);
        }

        protected virtual Slot369WheelCharacterControlWrapper GetWheelCharacterControlWrapper(ISlotSceneProvider sceneProvider) =>
            new Slot369WheelCharacterControlWrapper(sceneProvider);

        public async Task PlayAsync(CancellationToken token)
        {
            _footer.ToBusySpin();
            _character.PlayAnticipation();
            _anticipationController.Enable();
            try
            {
                // The answer is pushed into the holder before anything is animated, so the state
                // machine's response sees this wheel spin.
                _responseHolder.PushResponse(await _spinRequester.DoRequest());
                // This relies on the spin model provider holding the answer just requested. If
                // Current is null, the NullReferenceException is caught below and handled as an
                // error.
                var wheel = _spinModel.Current.Wheel;
                await _wheelController.ShowAsync(token);
                // The sector index selects the spin event. For example, index 4 posts "spin_4" to
                // the wheel node.
                await _wheelController.SpinToAsync(wheel.SectorIndex, token);
                await _resultProcessor.ProcessAsync(wheel, token);
                await _wheelController.HideAsync(token);
            }
            catch (Exception exception) when (exception is not OperationCanceledException)
            {
                // The filter lets OperationCanceledException propagate to the caller. The finally
                // block below still runs in that case.
                await _errorHandler.Handle(exception, token);
            }
            finally
            {
                // The finally block runs after success, an error or cancellation, undoing the
                // three changes made before the try in reverse order.
                _anticipationController.Disable();
                _character.PlayIdle();
                _footer.ToIdleSpin();
            }
        }
    }
}
