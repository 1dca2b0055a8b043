/*
 * Worker that runs at the end of respins and returns the game to the mode the respins came from.
 * IsTriggeredFromFreeSpins chooses between free-spin and base-game handling at four points: the
 * early win update, the award zone reset, the background, and where the final win goes. The order
 * is: clear the fake-reel flag, put the footer into busy stop, send Stop and End, reset the award
 * zone, await the end popup, then restore the background, indicator, reels and footer and settle
 * the win. Every step reads the current response, so the result depends on it staying the same for
 * the whole run.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Popups.ReSpins.Controllers;
using ZALVETIA.Machines.Shared.SharedServices;
using ZALVETIA.Machines.Shared.Slot.AwardZone.Controller;
using ZALVETIA.Machines.Shared.Slot.AwardZone.Factory;
using ZALVETIA.Machines.Shared.Slot.Components.CustomReSpinsIndicator;
using ZALVETIA.Machines.Shared.Slot.FakeReels;
using ZALVETIA.Machines.Shared.Slot.Footer;
using ZALVETIA.Machines.Shared.Slot.Footer.WinAmount;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
using ZALVETIA.Machines.Slot.Events.ReelsEvents;
using ZALVETIA.Machines.Slot.Events.RespinEvents;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.Slot.Slot417.Features.Respins.Background;
using ZALVETIA.Machines.Slot.Slot.Slot417.Model;
using ZALVETIA.Machines.Slot.Slot.Slot417.ReelEngine;
using Evtero;
using Evtero.Ext;
using Slots.Common;
using Slots.Common.Helpers;
using Slots.Common.StagesBase;

namespace ZALVETIA.Machines.Slot.Slot.Slot417.Features.Respins.Workers
{
    public class Slot417EndOfReSpinsWorker : IWorker
    {
        private readonly IResponseProvider<Slot417MaasSpinModel> _responseProvider;
        private readonly Slot417BackgroundController _backgroundController;
        private readonly ICustomReSpinsIndicatorController _reSpinsIndicatorController;
        private readonly IReSpinsEndPopupController _endPopupController;
        private readonly Slot417ReelStateController _reelStateController;
        private readonly IAwardZoneController _awardZoneController;
        private readonly IAwardZoneDetectorFactory _awardZoneDetectorFactory;
        private readonly ISlotSharedDataStorage _sharedDataStorage;
        private readonly IEventAggregator _eventAggregator;
        private readonly IGameSession _gameSession;
        private readonly ISpinStopFooter _footer;
        private readonly IFakeReelsController _fakeReels;
        private readonly IStageHolder _stageHolder;
        private readonly IFramePulse _framePulse;

        public Slot417EndOfReSpinsWorker(
            IResponseProvider<Slot417MaasSpinModel> responseProvider,
            Slot417BackgroundController backgroundController,
            IEventAggregator eventAggregator,
            IGameSession gameSession,
            ISpinStopFooter footer,
            IFakeReelsController fakeReels,
            IAwardZoneController awardZoneController,
            IAwardZoneDetectorFactory awardZoneDetectorFactory,
            IStageHolder stageHolder,
            IFramePulse framePulse,
            Slot417ReelStateController reelStateController,
            ICustomReSpinsIndicatorController reSpinsIndicatorController,
            IReSpinsEndPopupController endPopupController,
            ISlotSharedDataStorage sharedDataStorage)
        {
            _responseProvider = responseProvider;
            _backgroundController = backgroundController;
            _eventAggregator = eventAggregator;
            _gameSession = gameSession;
            _footer = footer;
            _fakeReels = fakeReels;
            _awardZoneController = awardZoneController;
            _awardZoneDetectorFactory = awardZoneDetectorFactory;
            _stageHolder = stageHolder;
            _framePulse = framePulse;
            _reelStateController = reelStateController;
            _reSpinsIndicatorController = reSpinsIndicatorController;
            _endPopupController = endPopupController;
            _sharedDataStorage = sharedDataStorage;
        }

        public async Task DoWorkAsync(CancellationToken token)
        {
            // Clears the flag that Slot417BeginReSpinsWorker set.
            _sharedDataStorage.Clear("RespinFakeReels");
            
            _footer.ToBusyStop();
            
            if (!IsTriggeredFromFreeSpins())
            {
                // Not awaited, so the worker goes on before the win update is handled. This early
                // update happens only for respins triggered from the base game.
                _eventAggregator.SendMessageAsync(new DefaultUpdateWinEvent(_responseProvider.Current.ReSpinAccumulatedWin));
            }
            
            _eventAggregator.SendMessage<Stop>();
            
            _eventAggregator.SendMessage<End>();
            
            // A random zone is taken from the detector of the mode being returned to.
            var awardZone =
                IsTriggeredFromFreeSpins()
                    ? _awardZoneDetectorFactory.FreeSpinAwardZoneDetector.GetRandomAwardZone()
                    : _awardZoneDetectorFactory.BaseGameAwardZoneDetector.GetRandomAwardZone();

            // The reset runs on the stage token, while the popup below uses the worker's token, so
            // each can be cancelled separately.
            await _framePulse.StartActionSafeAsync(_awardZoneController.ResetAction(awardZone),
                    _stageHolder.CurrentStage.StageCancellationToken)
                .WithCancellation(_stageHolder.CurrentStage.StageCancellationToken);
            
            await _endPopupController.ShowPopupAsync(token);
            
            if (IsTriggeredFromFreeSpins())
            {
                _backgroundController.ChangeToFreeSpinBackground();
            }
            else
            {
                _backgroundController.ChangeToBaseGameBackground();
            }
            
            _reSpinsIndicatorController.HideIndicator();
            
            // The reels are refilled first and the fake reels updated after, so the fake reels
            // match the new main reel contents.
            _reelStateController.FillMainEngineReelWithRandomRegularIcons(); 
            
            _fakeReels.UpdateFakeReels();

            _footer.SetReSpinMode(false);
            
            // Returning to free spins shows the accumulated free-spin win. In the base game, the
            // respin win is added to the coins instead, so coins change only in that branch.
            if (IsTriggeredFromFreeSpins())
            {
                _eventAggregator.SendMessageAsync(
                    new DefaultUpdateWinEvent(_responseProvider.Current.FreeSpinAccumulatedWin));
            }
            else
            {
                _gameSession.AddToCoinsFromSlot(_responseProvider.Current.ReSpinAccumulatedWin);
            }
            
            _footer.ToIdleSpin();
        }

        /// <summary>
        /// True when free spins exist and the current count differs from the total. For example,
        /// total 10 with current 4 is true; total 10 with current 10 is false and is treated as
        /// base game; a total of 0 is always false.
        /// </summary>
        private bool IsTriggeredFromFreeSpins()
            => _responseProvider.Current.TotalFreeSpinCount > 0 &&
               _responseProvider.Current.CurrentFreeSpinCount != _responseProvider.Current.TotalFreeSpinCount;
    }
}
