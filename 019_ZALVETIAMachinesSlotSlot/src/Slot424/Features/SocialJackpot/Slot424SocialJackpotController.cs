/*
 * Awards a re-spin's social jackpot in a fixed order. It reads the win once and returns at once
 * when it is 0. Otherwise it queues the jackpot popup, plays the panel item's win, shows every
 * queued popup, adds the win to the footer and disables the item's anticipation. Each step awaits
 * the one before it, so if an awaited step throws, for example on cancellation, the footer amount
 * and the anticipation are left unchanged.
 */
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Popups.Jackpot;
using ZALVETIA.Machines.Shared.Popups.Jackpot.Data;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.JackpotModule.Config.IntegrationStructure.JackpotId;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.SocialJackpotModule.Animation.Anticipation;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.SocialJackpotModule.Controller;
using ZALVETIA.Machines.Shared.Slot.Footer.WinAmount;

namespace ZALVETIA.Machines.Slot.Slot.Slot424.Features.SocialJackpot
{
    /// <summary>
    /// Awards the social jackpot a re-spin won, as 409's does: its popup queued, its panel item's win played, the queued
    /// popups shown, the win added to the footer's, and the item's anticipation off. A spin that won none does nothing.
    /// </summary>
    public class Slot424SocialJackpotController
    {
        /// <summary>
        /// Every social jackpot popup is built with this multiplier of 1; only the win amount
        /// varies.
        /// </summary>
        private const short DefaultMultiplier = 1;

        private readonly Slot424SocialJackpotDataProvider _dataProvider;
        private readonly IJackpotTypeToIntegrationMappingConfig _jackpotTypeToIntegrationMappingConfig;
        private readonly JackpotPopupDataQueue _jackpotPopupDataQueue;
        private readonly ISocialJackpotItemController _jackpotItemController;
        private readonly IJackpotPopupProcessor _jackpotPopupProcessor;
        private readonly ISocialJackpotItemAnticipationController _anticipationController;
        private readonly FooterWinAmountController _winAmountController;

        public Slot424SocialJackpotController(Slot424SocialJackpotDataProvider dataProvider,
            IJackpotTypeToIntegrationMappingConfig jackpotTypeToIntegrationMappingConfig, JackpotPopupDataQueue jackpotPopupDataQueue,
            ISocialJackpotItemController jackpotItemController, IJackpotPopupProcessor jackpotPopupProcessor,
            ISocialJackpotItemAnticipationController anticipationController, FooterWinAmountController winAmountController)
        {
            _dataProvider = dataProvider;
            _jackpotTypeToIntegrationMappingConfig = jackpotTypeToIntegrationMappingConfig;
            _jackpotPopupDataQueue = jackpotPopupDataQueue;
            _jackpotItemController = jackpotItemController;
            _jackpotPopupProcessor = jackpotPopupProcessor;
            _anticipationController = anticipationController;
            _winAmountController = winAmountController;
        }

        public async Task AwardSocialJackpotAsync(CancellationToken token)
        {
            // GetWin returns 0 when there is no current response or the response holds no social
            // jackpots, so those cases end here before anything is queued or played.
            var win = _dataProvider.GetWin();
            if (win == 0)
            {
                return;
            }

            // The popup must be in the queue before ProcessAllJackpotPopupsAsync runs; otherwise
            // that call would not show it. The popup id comes from the mapping for
            // NamedJackpot.Social.
            _jackpotPopupDataQueue.Put(new JackpotPopupDto(_jackpotTypeToIntegrationMappingConfig.TypeToIdMapping[NamedJackpot.Social],
                DefaultMultiplier, win));
            await _jackpotItemController.PlayCurrentWinAsync(win, token);
            // This processes the whole queue, so any popups queued earlier by other code are shown
            // here too.
            await _jackpotPopupProcessor.ProcessAllJackpotPopupsAsync(token);
            // The footer gains the win only after the popups finish.
            _winAmountController.AddAmount(win);
            // Anticipation is switched off last, after the win has been played and credited.
            _anticipationController.Disable();
        }
    }
}
