/*
 * Starts a respin round for the current spin. DoWorkAsync puts the footer into busy and respin
 * mode and prepares the lion processor chosen by the free-spins condition. It then runs the
 * delayed engine switch alongside the start popup and waits for both. Only after that does it play
 * lion roars together with delayed sticky icon reveals: one phase for a single-lion mode, or a
 * left phase followed by a right phase for BothLions. Two different flags are used: the
 * "IsFreeSpinsMode" condition picks the lion processor, while IsReSpinFromFreeSpin on the response
 * model picks the engine.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Popups.ReSpins.Controllers;
using ZALVETIA.Machines.Shared.Slot.FakeReels;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
using ZALVETIA.Machines.Slot.Events.RespinEvents;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.MultiEngine.SlotSwitch;
using ZALVETIA.Machines.Slot.Slot.Slot290;
using ZALVETIA.Machines.Slot.Slot.Slot367.Features.Enums;
using ZALVETIA.Machines.Slot.Slot.Slot367.Features.Respins;
using ZALVETIA.Machines.Slot.Slot.Slot367.Model;
using ZALVETIA.Machines.Slot.Slot.Slot414.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot414.Features.Lions;
using Evtero;
using Slots.Common;

namespace ZALVETIA.Machines.Slot.Slot.Slot414.ReSpins.Workers
{
    public class Slot414BeginReSpinsWorker : IWorker
    {
        private readonly IMultiModeSlotSwitcher _slotSwitcher;
        private readonly Slot414SwitcherConfig _switcherConfig;
        /// <summary>
        /// Wait passed to GameTimer.Wait before the engine switch, paced by the frame pulse; the
        /// start popup is already showing during this wait.
        /// </summary>
        private const int Delay = 1050;
        /// <summary>
        /// Wait before each sticky step, so the reveal starts later than the lion roar it runs
        /// alongside.
        /// </summary>
        private const int StickyRevealDelay = 1000;
        private readonly ISpinStopFooter _footer;
        private readonly IReSpinsStartPopupController _startPopupController;
        private readonly IFakeReelsController _fakeReels;
        private readonly IResponseProvider<Slot367MaasSpinModel> _maasResponseProvider;
        private readonly IResponseProvider<SpinResponse> _spinResponseProvider;
        /// <summary>
        /// Lion processors keyed by their IsFreeSpins flag; a lookup throws if no processor was
        /// registered for the flag value computed at run time.
        /// </summary>
        private readonly Dictionary<bool, ISlot414LionsProcessor> _lionsProcessors;
        private readonly IEventAggregator _eventAggregator;
        private readonly IFramePulse _framePulse;
        private readonly ISlot414ReSpinReelStateController _reelStateController;
        private readonly ISlot367StickyIconProcessor _stickyIconProcessor;
        private readonly Slot367ReSpinCounterController _reSpinsCounterController;
        private readonly IResponseCondition<SpinResponse> _isFreeSpinsCondition;
        public Slot414BeginReSpinsWorker(
            IMultiModeSlotSwitcher slotSwitcher,
            Slot414SwitcherConfig switcherConfig,
            ISpinStopFooter footer,
            IReSpinsStartPopupController startPopupController,
            IFakeReelsController fakeReels, 
            IList<ISlot414LionsProcessor> lionsProcessors,
            IEventAggregator eventAggregator, 
            IFramePulse framePulse, 
            ISlot414ReSpinReelStateController reelStateController, 
            ISlot367StickyIconProcessor stickyIconProcessor, 
            Slot367ReSpinCounterController reSpinsCounterController, 
            IResponseProvider<Slot367MaasSpinModel> maasResponseProvider,
            IResponseProvider<SpinResponse> spinResponseProvider,
            IConditionProvider conditionProvider
            )
        {
            _slotSwitcher = slotSwitcher;
            _switcherConfig = switcherConfig;
            _footer = footer;
            _startPopupController = startPopupController;
            _fakeReels = fakeReels;
            // ToDictionary throws if two injected processors share the same IsFreeSpins value, so
            // at most one processor per value is allowed.
            _lionsProcessors = lionsProcessors.ToDictionary(x => x.IsFreeSpins);
            _eventAggregator = eventAggregator;
            _framePulse = framePulse;
            _reelStateController = reelStateController;
            _stickyIconProcessor = stickyIconProcessor;
            _reSpinsCounterController = reSpinsCounterController;
            _maasResponseProvider = maasResponseProvider;
            _spinResponseProvider = spinResponseProvider;
            // The condition is looked up once by key at construction, but it is evaluated again on
            // every run of DoWorkAsync.
            _isFreeSpinsCondition = conditionProvider.GetCondition<IResponseCondition<SpinResponse>>("IsFreeSpinsMode");
        }
        
        public async Task DoWorkAsync(CancellationToken token)
        {
            // Computed from both the current and the previous spin response, then reused for every
            // processor lookup below, so all phases use the same processor.
            var isFreeSpins = _isFreeSpinsCondition.IsSatisfied(_spinResponseProvider.Current, _spinResponseProvider.Previous);
            _footer.ToBusyStop();
            _footer.SetReSpinMode(true);
            _lionsProcessors[isFreeSpins].InitializeStates();
            // Both tasks start at once, so the popup plays during the switch delay; the roars
            // below wait until the popup and the whole switch, including its sticky icon adding,
            // have finished.
            await Task.WhenAll(SwitchSlotWithDelayAsync(token), _startPopupController.ShowPopupAsync(token));

            // BothLions plays in two sequential phases; any other mode is passed straight to the
            // processor as a single phase.
            if (_maasResponseProvider.Current.RespinMode == Slot367RespinMode.BothLions)
            {
                await Task.WhenAll(
                    _lionsProcessors[isFreeSpins].GetLionRoarActions(Slot367RespinMode.LeftLion, token, true),
                    RevealStickyWithDelayAsync(token)
                );
                // Starts only after the left roar and the first sticky reveal have both completed,
                // so the right side's values follow the left side's.
                await Task.WhenAll(
                    _lionsProcessors[isFreeSpins].GetLionRoarActions(Slot367RespinMode.RightLion, token, true),
                    ShowValuesForRightWithDelayAsync(token)
                );
            }
            else
            {
                await Task.WhenAll(
                    _lionsProcessors[isFreeSpins].GetLionRoarActions(_maasResponseProvider.Current.RespinMode, token, true),
                    RevealStickyWithDelayAsync(token)
                );
            }
        }

        private async Task RevealStickyWithDelayAsync(CancellationToken token)
        {
            await GameTimer.Wait(StickyRevealDelay, _framePulse, token);
            // The false flag passed here differs from the true passed when icons are added during
            // the switch.
            await _stickyIconProcessor.RevealStickyIconsAsync(false, token);
        }
        
        private async Task ShowValuesForRightWithDelayAsync(CancellationToken token)
        {
            await GameTimer.Wait(StickyRevealDelay, _framePulse, token);
            await _stickyIconProcessor.ShowStickyForRightAfterLeftAsync(token);
        }


        /// <summary>
        /// The reel cleanup, fake reel refresh and counter steps run only after SwitchAsync has
        /// completed.
        /// </summary>
        private async Task SwitchSlotWithDelayAsync(CancellationToken token)
        {
            await GameTimer.Wait(Delay, _framePulse, token);
            // Respins that came from free spins use the extended respins engine; all others use
            // the regular respins engine.
            if (_maasResponseProvider.Current.IsReSpinFromFreeSpin)
            {
                await _slotSwitcher.SwitchAsync(_switcherConfig.ExtendedReSpinsEngineIndex, token);
            }
            else
            {
                await _slotSwitcher.SwitchAsync(_switcherConfig.ReSpinsEngineIndex, token);
            }
            
            _footer.ResetWin();
            _reelStateController.CleanReels();
            _fakeReels.UpdateFakeReels();
            _reSpinsCounterController.Show();
            // The counter shows the respin count from the current model at the time of the switch.
            _reSpinsCounterController.SetCounter(_maasResponseProvider.Current.ReSpinCount);
            
            // The background change is sent without awaiting it, and the Start event is sent right
            // after.
            _eventAggregator.SendMessageAsync<Slot290Events.ChangeBackgroundReSpins>();
            _eventAggregator.SendMessage<Start>();
            
            // Sticky icons are added last; because DoWorkAsync awaits this task, the roar phase
            // cannot begin before they are in place.
            await _stickyIconProcessor.AddStickyIconsAsync(true, token);
        }
    }
}
