/*
 * Plays the win at the end of the re-spins. When the latest spin answer lists a social jackpot, a
 * series on the frame pulse queues the jackpot popup's data, plays the social jackpot item's win
 * for the first jackpot's amount, then shows the popup. After that, or at once when there is no
 * jackpot, the footer's total-win counter animates to the answer's win amount. Both steps use the
 * caller's cancellation token.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core.Actions;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Popups.Jackpot.Controllers;
using ZALVETIA.Machines.Shared.Popups.Jackpot.Data;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.SocialJackpotModule.Animation.Anticipation;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.SocialJackpotModule.Controller;
using ZALVETIA.Machines.Shared.Slot.Components.StickyIcons;
using ZALVETIA.Machines.Shared.Slot.Footer;
using ZALVETIA.Machines.Slot.Slot.Slot424.InstantWin;
using ZALVETIA.Machines.Slot.Slot.Slot424.Model;
using ZALVETIA.Machines.Slot.Slot.Slot424.ReelEngine;
using ZALVETIA.Machines.Slot.Slot.Slot424.Respins;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Ext;
using Slots.Common.Helpers;

namespace ZALVETIA.Machines.Slot.Slot.Slot424.Respins
{
    public class Slor424RespinIconWinController
    {
        /// <summary>
        /// Popup index passed to JackpotPopupDto for the social jackpot popup.
        /// </summary>
        private const int SocialJackpotPopupIndex = 4;
        private readonly IFramePulse _framePulse;
        private readonly IFooterFreeSpinsTotalWinController _totalWinController;
        private readonly IStickyIconController _stickyIconController;
        private readonly IJackpotPopupController _jackpotPopupController;
        private readonly JackpotPopupDataQueue _jackpotPopupDataQueue;
        private readonly Slot424EngineActivator _slot424EngineActivator;
        private readonly IResponseProvider<Slot424MaasSpinModel> _responseProvider;
        private readonly ISocialJackpotItemAnticipationController _socialJackpotController;
        private readonly ISocialJackpotItemController _sjWinController;
        
        private readonly Dictionary<string, int> _jackpotMapping = new Dictionary<string, int>();

        public Slor424RespinIconWinController(IFramePulse framePulse, IFooterFreeSpinsTotalWinController totalWinController, 
            IStickyIconController stickyIconController, IJackpotPopupController jackpotPopupController, 
            JackpotPopupDataQueue jackpotPopupDataQueue, Slot424EngineActivator slot424EngineActivator,
            IResponseProvider<Slot424MaasSpinModel> responseProvider, ISocialJackpotItemAnticipationController socialJackpotController, ISocialJackpotItemController sjWinController)
        {
            _framePulse = framePulse;
            _totalWinController = totalWinController;
            _stickyIconController = stickyIconController;
            _jackpotPopupController = jackpotPopupController;
            _jackpotPopupDataQueue = jackpotPopupDataQueue;
            _slot424EngineActivator = slot424EngineActivator;
            _responseProvider = responseProvider;
            _socialJackpotController = socialJackpotController;
            _sjWinController = sjWinController;
            
            _jackpotMapping.Add("mini", 0);
            _jackpotMapping.Add("minor", 1);
            _jackpotMapping.Add("major", 2);
        }

        /// <summary>
        /// The re-spins' win at their end: the social jackpot's flow where the round won one, then the footer's win
        /// counter runs to the round's win (no answer field gives a sticky icon's own amount).
        /// </summary>
        public async Task ProcessWinAsync(CancellationToken token)
        {
            // The null-conditional chain yields null when SocialJackpot or its list is missing,
            // and null > 0 is false, so the jackpot flow is skipped instead of throwing.
            if (_responseProvider.Current.SocialJackpot?.SocialJackpots?.Count > 0)
            {
                // The series built by SocialJackpotWinFlow is awaited in full before the win box
                // is touched.
                await _framePulse.StartActionSafeAsync(SocialJackpotWinFlow(token), token);
            }

            // Runs whether or not a jackpot was won, always with the answer's total WinAmount.
            await ForceUpdateWinBox(_responseProvider.Current.WinAmount, token);
        }

        private AbstractIntervalAction SocialJackpotWinFlow(CancellationToken token)
        {
            // Only the first listed jackpot is played here. Its win is converted to long for both
            // the popup data and the win animation.
            var jackpotWin = (long)_responseProvider.Current.SocialJackpot.SocialJackpots[0].JackpotWin;

            // SeriesAction runs its steps one after another, so the popup data is in the queue
            // before ShowPopupAsync runs in the last step.
            return new SeriesAction(
                new FuncIntervalAction(() =>
                    {
                        var popupDto = new JackpotPopupDto(SocialJackpotPopupIndex, 1, jackpotWin);
                        _jackpotPopupDataQueue.Put(popupDto);
                    }),
                new LazyTaskAction(t => _sjWinController.PlayCurrentWinAsync(jackpotWin, token), token),
                new LazyTaskAction(t => _jackpotPopupController.ShowPopupAsync(t), token));
        }

        private string GetJackpotType(string iconId)
        {
            return iconId.ToLowerInvariant().Split('_').Last();
        }

        public Task ForceUpdateWinBox(long winAmount, CancellationToken token)
        {
            // The digit animation starts inside a frame-pulse action, and the returned task is
            // tied to the token through WithCancellation.
            return _framePulse.StartActionAsync(new FuncIntervalAction(() =>
            {
                _totalWinController.StartDigitAnimation(winAmount);
            })).WithCancellation(token);
        }
    }
}
