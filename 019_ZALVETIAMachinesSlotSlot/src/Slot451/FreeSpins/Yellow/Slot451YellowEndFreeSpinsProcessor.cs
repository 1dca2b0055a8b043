/*
 * Closes a yellow free-spins round and returns the machine to the regular slot mode. ProcessAsync
 * awaits the double wheel processing, then animates the footer win box to the round's accumulated
 * win with the configured delay, and then awaits the end popup. Only after that does it refill the
 * regular-mode engines with random regular icons, call Bg() on the background, clear the win box,
 * switch to the regular mode and put the footer back to idle spin. If an awaited step throws, for
 * example on cancellation, none of the later steps that restore the regular mode run.
 */
using System.Threading;
using System.Threading.Tasks;
using Autofac.Features.Indexed;
using ZALVETIA.Machines.Core;
using ZALVETIA.Machines.Core.BaseGame;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Popups.FreeSpins.Controllers;
using ZALVETIA.Machines.Shared.Popups.Jackpot.Controllers;
using ZALVETIA.Machines.Shared.Slot.Components.CustomFreeSpinsIndicator;
using ZALVETIA.Machines.Shared.Slot.Footer.WinAmount;
using ZALVETIA.Machines.Shared.Slot.FreeSpinsSlot.FreeSpinsWithModes;
using ZALVETIA.Machines.Slot.MultiEngine.SlotSwitch;
using ZALVETIA.Machines.Slot.Slot.Slot451.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot451.Features.Respins.Background;
using ZALVETIA.Machines.Slot.Slot.Slot451.FreeSpins;
using ZALVETIA.Machines.Slot.Slot.Slot451.IconsSetter;
using ZALVETIA.Machines.Slot.Slot.Slot451.Jackpot;
using ZALVETIA.Machines.Slot.Slot.Slot451.Model;
using ZALVETIA.Machines.Slot.Wheel;
using Newtonsoft.Json;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.Slot.Slot451.Wheel;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.FreeSpins.Yellow
{
    public class Slot451YellowEndFreeSpinsProcessor : IEndFreeSpinsProcessor
    {
        public string FreeSpinsType { get; }

        private readonly Slot451BackgroundController _backgroundController;
        
        private readonly Slot451SwitcherConfig _switcherConfig;

        private readonly IMultiModeSlotSwitcher _multiModeSlotSwitcher;
        private readonly ISpinStopFooter _footer;
        
        private readonly FooterWinAmountController          _totalWinController;
        private readonly IFreeSpinEndPopupController        _endPopupController;
        /// <summary>
        /// Source of FreeSpinAccumulatedWin for the current response, read once when the win box is
        /// set.
        /// </summary>
        private readonly IResponseProvider<Slot451MaasSpinModel> _spinModel;
        /// <summary>
        /// Despite the field name, it is given RegularSlotMode here, so it fills the regular-mode
        /// engines before that mode is switched in.
        /// </summary>
        private readonly Slot451RandomIconsSetter _baseGameIconsSetter;
        private readonly Slot451WheelProcessor          _wheelProcessor;
        /// <summary>
        /// Supplies WinBoxAnimationDelay, which is passed to the win amount controller together
        /// with the token.
        /// </summary>
        private readonly Slot451FreeSpinsConfig                 _freeSpinsConfig;

        public Slot451YellowEndFreeSpinsProcessor(
                                                     string                            freeSpinsType,
                                                     Slot451RandomIconsSetter baseGameIconsSetter,
                                                     Slot451BackgroundController backgroundController,
                                                     Slot451SwitcherConfig switcherConfig,
                                                     IMultiModeSlotSwitcher multiModeSlotSwitcher,
                                                     ISpinStopFooter footer,
                                                     IResponseProvider<Slot451MaasSpinModel> spinModel,
                                                     IFreeSpinEndPopupController endPopupController,
                                                     FooterWinAmountController totalWinController,
                                                     Slot451WheelProcessor wheelProcessor,
                                                     Slot451FreeSpinsConfig freeSpinsConfig
        )
        {
            _backgroundController   = backgroundController;
            _switcherConfig         = switcherConfig;
            _multiModeSlotSwitcher  = multiModeSlotSwitcher;
            _footer                 = footer;
            _spinModel              = spinModel;
            _endPopupController     = endPopupController;
            _totalWinController     = totalWinController;
            _wheelProcessor         = wheelProcessor;
            _freeSpinsConfig        = freeSpinsConfig;
            _baseGameIconsSetter    = baseGameIconsSetter;
            FreeSpinsType = freeSpinsType;
        }
        
        
        public async Task ProcessAsync(CancellationToken token)
        {
            // Awaited to completion before any win display, so the wheel finishes while the double
            // mode is still the active one.
            await _wheelProcessor.DoubleProcessAsync(token);
            
            await _totalWinController.SetAmountAsync(_spinModel.Current.FreeSpinAccumulatedWin, _freeSpinsConfig.WinBoxAnimationDelay, token);
            // The popup is awaited, so the icons, background and mode change only after this call
            // returns.
            await _endPopupController.ShowPopupAsync(token);
            _baseGameIconsSetter.SetRandomIcons(_switcherConfig.RegularSlotMode);
            _backgroundController.Bg();
            
            // Reset runs after the popup, so the total set above stays in the win box while the
            // popup is shown.
            _totalWinController.Reset();
            // The icons for RegularSlotMode were set two steps earlier, so the mode is already
            // filled when it becomes active.
            _multiModeSlotSwitcher.Switch(_switcherConfig.RegularSlotMode);
            // The footer returns to idle only as the very last step, after the mode switch.
            _footer.ToIdleSpin();
        }
    } 
}
