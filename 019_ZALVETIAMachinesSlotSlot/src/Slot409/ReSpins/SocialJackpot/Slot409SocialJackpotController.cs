/*
 * Pays out the social jackpot when the current spin model carries one. It queues popup data with
 * the jackpot id and win amount, then plays the win on the jackpot item and processes the popups.
 * After that it adds the win to the footer total and turns anticipation off. The steps are awaited
 * strictly in sequence. Cancellation during either await therefore stops before the footer is
 * updated and before anticipation is disabled.
 */
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Popups.Jackpot;
using ZALVETIA.Machines.Shared.Popups.Jackpot.Data;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.JackpotModule.Config.IntegrationStructure.JackpotId;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.SocialJackpotModule.Animation.Anticipation;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.SocialJackpotModule.Controller;
using ZALVETIA.Machines.Shared.Slot.Footer.WinAmount;
using ZALVETIA.Machines.Slot.Slot.Slot409.Model;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.SocialJackpot
{
    public class Slot409SocialJackpotController
    {
        /// <summary>
        /// Multiplier value placed in every popup this controller queues.
        /// </summary>
        public const short DefaultMultiplier = 1;

        private readonly FooterWinAmountController _winAmountController;
        private readonly ISocialJackpotItemAnticipationController _socialJackpotItemAnticipationController;
        private readonly IJackpotTypeToIntegrationMappingConfig _jackpotTypeToIntegrationMappingConfig;
        private readonly IResponseProvider<Slot409MaasSpinModel> _spinModel;
        private readonly IJackpotPopupProcessor _jackpotPopupProcessor;
        private readonly JackpotPopupDataQueue _jackpotPopupDataQueue;
        private readonly ISocialJackpotItemController _jackpotItemController;

        public Slot409SocialJackpotController(IJackpotTypeToIntegrationMappingConfig jackpotTypeToIntegrationMappingConfig,
            IResponseProvider<Slot409MaasSpinModel> spinModel, JackpotPopupDataQueue jackpotPopupDataQueue,
            ISocialJackpotItemController jackpotItemController, IJackpotPopupProcessor jackpotPopupProcessor,
            ISocialJackpotItemAnticipationController socialJackpotItemAnticipationController, FooterWinAmountController winAmountController)
        {
            _jackpotTypeToIntegrationMappingConfig = jackpotTypeToIntegrationMappingConfig;
            _spinModel = spinModel;
            _jackpotPopupDataQueue = jackpotPopupDataQueue;
            _jackpotItemController = jackpotItemController;
            _jackpotPopupProcessor = jackpotPopupProcessor;
            _socialJackpotItemAnticipationController = socialJackpotItemAnticipationController;
            _winAmountController = winAmountController;
        }

        public async Task ProcessAsync(CancellationToken token)
        {
            // Without social jackpot data nothing is queued or played, and anticipation is left as
            // it was.
            if (_spinModel.Current.SocialJackpot == null)
            {
                return;
            }

            long winAmount = _spinModel.Current.SocialJackpot.JackpotWin;
            // The popup id is looked up from the mapping under NamedJackpot.JackpotSocial. The
            // data is queued before the popup processor runs so that it is there to show.
            _jackpotPopupDataQueue.Put(new JackpotPopupDto(
                _jackpotTypeToIntegrationMappingConfig.TypeToIdMapping[NamedJackpot.JackpotSocial], DefaultMultiplier,
                winAmount));

            // The item's win animation finishes before any popup opens.
            await _jackpotItemController.PlayCurrentWinAsync(winAmount, token);
            await _jackpotPopupProcessor.ProcessAllJackpotPopupsAsync(token);
            // The footer total grows only after the popups are done.
            _winAmountController.AddAmount(winAmount);
            _socialJackpotItemAnticipationController.Disable();
        }
    }
}
