/*
 * Closes a respin round and hands play back to free spins or regular mode. When free spins exist,
 * DoWorkAsync first copies the accumulated win into the free-spins total. It then disables jackpot
 * anticipation, shows the final respin count and awaits the end flow. Next it runs the delayed
 * engine switch alongside the end popup; the switch sends End, leaves respin mode, removes sticky
 * icons and changes engine, then resets icons, win boxes and pots. Finally it either resumes free
 * spins mode or credits the accumulated win to the session, and idles the footer.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Popups.ReSpins.Controllers;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.SocialJackpotModule.Animation.Anticipation;
using ZALVETIA.Machines.Shared.Slot.FakeReels;
using ZALVETIA.Machines.Shared.Slot.Footer;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
using ZALVETIA.Machines.Slot.Events.RespinEvents;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.MultiEngine.SlotSwitch;
using ZALVETIA.Machines.Slot.Slot.Slot273.Icons;
using ZALVETIA.Machines.Slot.Slot.Slot367.Features.Respins;
using ZALVETIA.Machines.Slot.Slot.Slot367.Model;
using ZALVETIA.Machines.Slot.Slot.Slot414.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot414.Features.Pots;
using ZALVETIA.Machines.Slot.Slot.Slot414.Features.Trails.WinBoxes;
using ZALVETIA.Machines.Slot.Slot.Slot414.Icons;
using Evtero;
using Slots.Common;

namespace ZALVETIA.Machines.Slot.Slot.Slot414.ReSpins.Workers
{
    public class Slot414EndOfReSpinsWorker : IWorker
    {
        /// <summary>
        /// Wait before leaving the respin engine, the same value the begin worker waits before
        /// entering it; the end popup runs during this wait.
        /// </summary>
        private const int SlotSwitchDelay = 1050;
        /// <summary>
        /// Short final wait after the footer is idle, before the worker completes.
        /// </summary>
        private const int EndReSpinDelay = 150;
        private readonly IEventAggregator _eventAggregator;
        private readonly ISpinStopFooter _footer;
        private readonly IMultiModeSlotSwitcher _slotSwitcher;
        private readonly IFakeReelsController _fakeReels;
        private readonly IReSpinsEndPopupController _reSpinsEndController;
        private readonly Slot367ReSpinCounterController _reSpinCounterController;
        private readonly IResponseProvider<Slot367MaasSpinModel> _responseProvider;
        private readonly IFramePulse _framePulse;
        private readonly Slot414SwitcherConfig _switcherConfig;
        private readonly ISlot367StickyIconProcessor _stickyIconProcessor;
        private readonly Slot273IconsSwitcher _iconsSwitcher;
        private readonly ISlot414PotController _potController;
        private readonly ISlot414ReSpinEndFlowController _reSpinsFlowEndController;
        private readonly ISlot414ReSpinWinBoxProcessor _winBoxController;
        private readonly IGameSession _gameSession;
        private readonly ISocialJackpotItemAnticipationController _socialJackpotController;
        private readonly ISlot414IconsReplacer _iconsReplacer;
        private readonly IFooterFreeSpinsTotalWinController _freeSpinsTotalWinController;

        public Slot414EndOfReSpinsWorker(IEventAggregator eventAggregator, 
            ISpinStopFooter footer, 
            IMultiModeSlotSwitcher slotSwitcher, 
            IFakeReelsController fakeReels, 
            IReSpinsEndPopupController reSpinsEndController, 
            Slot367ReSpinCounterController reSpinCounterController, 
            IResponseProvider<Slot367MaasSpinModel> responseProvider, 
            IFramePulse framePulse,
            Slot414SwitcherConfig switcherConfig,
            ISlot367StickyIconProcessor stickyIconProcessor,
            Slot273IconsSwitcher iconsSwitcher,
            ISlot414PotController potController,
            ISlot414ReSpinEndFlowController reSpinsFlowEndController,
            ISlot414ReSpinWinBoxProcessor winBoxController,
            IGameSession gameSession,
            ISocialJackpotItemAnticipationController socialJackpotController,
            ISlot414IconsReplacer iconsReplacer,
            IFooterFreeSpinsTotalWinController freeSpinsTotalWinController)
        {
            _eventAggregator = eventAggregator;
            _footer = footer;
            _slotSwitcher = slotSwitcher;
            _fakeReels = fakeReels;
            _reSpinsEndController = reSpinsEndController;
            _reSpinCounterController = reSpinCounterController;
            _responseProvider = responseProvider;
            _framePulse = framePulse;
            _switcherConfig = switcherConfig;
            _stickyIconProcessor = stickyIconProcessor;
            _iconsSwitcher = iconsSwitcher;
            _potController = potController;
            _reSpinsFlowEndController = reSpinsFlowEndController;
            _winBoxController = winBoxController;
            _gameSession = gameSession;
            _socialJackpotController = socialJackpotController;
            _iconsReplacer = iconsReplacer;
            _freeSpinsTotalWinController = freeSpinsTotalWinController;
        }

        public async Task DoWorkAsync(CancellationToken token)
        {
            // In free spins, the footer's free-spins total becomes the respin round's accumulated
            // win; regular play skips this and credits coins further down instead.
            if (_responseProvider.Current.TotalFreeSpinCount > 0)
            {
                _freeSpinsTotalWinController.CurrentTotalWin = _responseProvider.Current.AccumulatedWin;
            }

            _socialJackpotController.Disable();
            _footer.ToBusyStop();
            
            // Shows the final respin count before the end flow plays.
            _reSpinCounterController.SetCounter(_responseProvider.Current.ReSpinCount);
            // The end flow finishes before the popup and the switch start, because both are only
            // created after this await.
            await _reSpinsFlowEndController.PlayFlowAsync(token);
            // The popup and the switch overlap, and both must complete before the fake reels are
            // refreshed.
            await Task.WhenAll(SwitchSlotWithDelayAsync(token), _reSpinsEndController.ShowPopupAsync(token));
            
            _fakeReels.UpdateFakeReels();

            // Free spins mode resumes when free spins remain, or when free spins exist and a
            // previous response is present. Example: CurrentFreeSpinCount 0, TotalFreeSpinCount 8
            // and a non-null Previous still select free spins mode, so no coins are credited here.
            if (_responseProvider.Current.CurrentFreeSpinCount > 0 || (_responseProvider.Current.TotalFreeSpinCount > 0 && _responseProvider.Previous != null))
            {
                _footer.SetFreeSpinMode(true);
            }
            else
            {
                // The accumulated win is added to the session's coins only on the path back to
                // regular play.
                _gameSession.AddToCoinsFromSlot(_responseProvider.Current.AccumulatedWin);
                _footer.ToIdleSpin();
            }

            // Runs on both paths, so the footer also ends idle in free spins mode.
            _footer.ToIdleSpin();
            
            await GameTimer.Wait(EndReSpinDelay, _framePulse, token);
        }

        private async Task SwitchSlotWithDelayAsync(CancellationToken token)
        {
            // The index is chosen before the wait and reused for the switch and the icon set, so
            // both target the same engine. With TotalFreeSpinCount 0 this is the regular engine,
            // the same test that gates the total-win copy in DoWorkAsync.
            var engineMode = _responseProvider.Current.TotalFreeSpinCount > 0 ? _switcherConfig.FreeSpinsEngineIndex : _switcherConfig.RegularEngineIndex;
            await GameTimer.Wait(SlotSwitchDelay, _framePulse, token);
            // The End event, the respin-mode reset and the sticky icon removal all happen before
            // the engine switch begins.
            _eventAggregator.SendMessage<End>();
            _footer.SetReSpinMode(false);
            _stickyIconProcessor.RemoveIcons();
            await _slotSwitcher.SwitchAsync(engineMode, token);

            // After the switch, the target engine gets icons from the replacer's random set, and
            // then the respin-only win boxes and pot states are hidden and reset.
            _iconsSwitcher.SetCurrentIconsForEngine(engineMode, _iconsReplacer.GetRandomIcons());
            _winBoxController.Hide();
            _potController.ResetStates();
        }
    }
}
