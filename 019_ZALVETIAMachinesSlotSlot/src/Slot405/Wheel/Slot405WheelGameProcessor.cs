/*
 * Runs the Slot405 wheel game through the Slot369 wheel processor unchanged. The only difference
 * is the character wrapper it builds, which brings in the Slot405 anticipation state. Every
 * dependency arrives through the constructor and goes straight to the base.
 */
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.Scene;
using ZALVETIA.Machines.Slot.Slot.Slot369.Api.Model;
using ZALVETIA.Machines.Slot.Slot.Slot369.Config;
using ZALVETIA.Machines.Slot.Slot.Slot369.Services;
using ZALVETIA.Machines.Slot.Slot.Slot369.Wheel.Character;
using ZALVETIA.Machines.Slot.Slot.Slot369.Wheel;
using ZALVETIA.Machines.Slot.Slot.Slot369.Wheel.Wheel;
using ZALVETIA.Machines.Slot.Slot.Slot405.Wheel.Character;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.SocialJackpotModule.Animation.Anticipation;
using ZALVETIA.Machines.Shared.Slot.ErrorHandling;
using Evtero;

namespace ZALVETIA.Machines.Slot.Slot.Slot405.Wheel
{
    public class Slot405WheelGameProcessor : Slot369WheelGameProcessor
    {
        /// <summary>
        /// Takes exactly the Slot369 dependency list in the same order and forwards it untouched,
        /// so any change to the base constructor signature must be mirrored here.
        /// </summary>
        public Slot405WheelGameProcessor(Slot369WheelControllerFacade wheelController, ISlot369Service gameService,
            Slot369WheelGameResultProcessor resultProcessor, IFramePulse framePulse, Slot369WheelConfig wheelConfig,
            ISpinStopFooter footer,
            ISocialJackpotItemAnticipationController anticipationController, ISlotSceneProvider sceneProvider,
            SlotErrorHandler errorHandler, ISpinRequestor<SpinResponse> spinRequester, ResponseHolder<SpinResponse> responseHolder,
            IResponseProvider<Slot369MaasSpinModel> spinModel)
            : base(wheelController, gameService, resultProcessor, framePulse, wheelConfig, footer
                , anticipationController, sceneProvider, errorHandler, spinRequester, responseHolder, spinModel)
        {
        }

        /// <summary>
        /// Creates a new Slot405 wrapper from the given scene provider on every call instead of
        /// caching one, so the wrapper this method supplies plays the Slot405 anticipation state.
        /// </summary>
        protected override Slot369WheelCharacterControlWrapper GetWheelCharacterControlWrapper(
            ISlotSceneProvider sceneProvider) =>
            new Slot405WheelCharacterControlWrapper(sceneProvider);
    }
}
