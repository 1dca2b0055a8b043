/*
 * Worker that runs when respins start, and whose steps must keep their order. It sends Begin and
 * switches the footer into respin mode, clearing the win in some cases. It sets the
 * "RespinFakeReels" flag, which the end worker clears, and awaits the start popup. Only after the
 * popup closes does it change the background, dim the reels and show the indicator. After a short
 * wait it awaits the joker intro, and only then sends Start.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Popups.ReSpins.Controllers;
using ZALVETIA.Machines.Shared.SharedServices;
using ZALVETIA.Machines.Shared.Slot.Components.CustomReSpinsIndicator;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
using ZALVETIA.Machines.Slot.Events.RespinEvents;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.Slot.Slot417.Features.IntroAnimation;
using ZALVETIA.Machines.Slot.Slot.Slot417.Features.Respins.Background;
using ZALVETIA.Machines.Slot.Slot.Slot417.Model;
using ZALVETIA.Machines.Slot.Slot.Slot417.ReelEngine;
using Evtero;
using Evtero.Ext;
using Slots.Common;
using Slots.Common.StagesBase;

namespace ZALVETIA.Machines.Slot.Slot.Slot417.Features.Respins.Workers
{
    public class Slot417BeginReSpinsWorker : IWorker
    {
        private const int PopupCloseDelay = 500;
        /// <summary>
        /// Only the previous response is read here, to decide whether the footer win is reset.
        /// </summary>
        private readonly IResponseProvider<Slot417MaasSpinModel> _maasSpinResponseProvider;
        private readonly Slot417BackgroundController _backgroundController;
        private readonly Slot417ReelStateController _reelStateController;
        private readonly Slot417BeginRespinsIntroAnimationController _beginRespinsIntroAnimationController;
        private readonly IReSpinsStartPopupController _startPopupController;
        private readonly ICustomReSpinsIndicatorController _reSpinCounterController;
        private readonly ISlotSharedDataStorage _sharedDataStorage;
        private readonly IEventAggregator _eventAggregator;
        private readonly ISpinStopFooter _footer;
        private readonly IStageHolder _stageHolder;

        public Slot417BeginReSpinsWorker(
            Slot417BackgroundController backgroundController,
            Slot417BeginRespinsIntroAnimationController beginRespinsIntroAnimationController,
            IReSpinsStartPopupController startPopupController,
            ICustomReSpinsIndicatorController reSpinCounterController,
            IEventAggregator eventAggregator,
            ISpinStopFooter footer,
            IStageHolder stageHolder,
            Slot417ReelStateController reelStateController,
            IResponseProvider<Slot417MaasSpinModel> maasSpinResponseProvider,
            ISlotSharedDataStorage sharedDataStorage)
        {
            _backgroundController = backgroundController;
            _beginRespinsIntroAnimationController = beginRespinsIntroAnimationController;
            _startPopupController = startPopupController;
            _reSpinCounterController = reSpinCounterController;
            _eventAggregator = eventAggregator;
            _footer = footer;
            _stageHolder = stageHolder;
            _reelStateController = reelStateController;
            _maasSpinResponseProvider = maasSpinResponseProvider;
            _sharedDataStorage = sharedDataStorage;
        }

        public async Task DoWorkAsync(CancellationToken token)
        {
            token.ThrowIfCancellationRequested();

            _eventAggregator.SendMessage<Begin>();

            _footer.SetReSpinMode(true);

            // && binds tighter than ||, so the win is reset when there is no previous response, or
            // when the previous response had no free spins and its current and total free spin
            // counts are equal. For example, previous counts of 10 and 10 with IsAnyFreeSpins
            // false reset the win. A previous response with IsAnyFreeSpins true keeps it.
            if (_maasSpinResponseProvider.Previous == null 
                || !_maasSpinResponseProvider.Previous.IsAnyFreeSpins 
                && _maasSpinResponseProvider.Previous.CurrentFreeSpinCount == _maasSpinResponseProvider.Previous.TotalFreeSpinCount)
            {
                _footer.ResetWin();
            }
            
            // Stays set for the whole respin feature; Slot417EndOfReSpinsWorker clears it first
            // thing.
            _sharedDataStorage.Set("RespinFakeReels", true);
            
            await _startPopupController.ShowPopupAsync(token);
            
            _backgroundController.ChangeToFreeSpinBackground();
            
            // The reels are dimmed before the intro runs; the intro then swaps the joker to its
            // dimmed icon.
            _reelStateController.PrepareBeginRespinsEngineReelWithDimmedIcons();
            
            _reSpinCounterController.ShowIndicator(false);
            
            // A cancelled token ends this wait as well as the popup step above.
            await GameTimer.Wait(PopupCloseDelay, null, token);
            
            // The intro runs on the current stage's token, not on this worker's token, so only
            // stage cancellation cuts it short.
            await _beginRespinsIntroAnimationController.GetBeginIntroAsync(_stageHolder.CurrentStage.StageCancellationToken);
            
            // Start is sent only after the intro has finished or been cancelled.
            _eventAggregator.SendMessage<Start>();
        }
    }
}
