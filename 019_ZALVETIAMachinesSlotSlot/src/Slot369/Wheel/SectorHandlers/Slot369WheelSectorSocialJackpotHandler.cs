/*
 * Plays the MEGA sector through the social jackpot panel instead of the footer. It stops the
 * jackpot anticipation, shows the sector's win on the wheel, then has the panel play the amount.
 */
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.SocialJackpotModule.Animation.Anticipation;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.SocialJackpotModule.Controller;
using ZALVETIA.Machines.Slot.Slot.Slot369.Api.Dto;

namespace ZALVETIA.Machines.Slot.Slot.Slot369.Wheel.SectorHandlers
{
    /// <summary>The MEGA sector: the social jackpot's anticipation ends and its panel plays the amount won.</summary>
    public class Slot369WheelSectorSocialJackpotHandler : ISlot369WheelSectorHandler
    {
        private readonly ISocialJackpotItemController _jackpotController;
        private readonly ISocialJackpotItemAnticipationController _anticipationController;
        private readonly Slot369WheelControllerFacade _wheelController;

        /// <summary>
        /// The sector type is fixed here, unlike the feature and panel jackpot handlers, which
        /// receive theirs through the constructor.
        /// </summary>
        public string SectorType => Slot369WheelSectorType.MEGA_JACKPOT;

        public Slot369WheelSectorSocialJackpotHandler(ISocialJackpotItemController jackpotController,
            ISocialJackpotItemAnticipationController anticipationController, Slot369WheelControllerFacade wheelController)
        {
            _jackpotController = jackpotController;
            _anticipationController = anticipationController;
            _wheelController = wheelController;
        }

        public async Task HandleAsync(Slot369WheelDto wheel, CancellationToken token)
        {
            // Anticipation is turned off before the win is shown, so the panel's anticipation,
            // which the wheel game switched on, stops before the wheel and panel play the result.
            _anticipationController.Disable();
            await _wheelController.ShowSectorWinAsync(SectorType, token);
            // This starts only after the wheel's sector win animation completes, and it plays the
            // answer's WinAmount.
            await _jackpotController.PlayCurrentWinAsync(wheel.WinAmount, token);
        }
    }
}
