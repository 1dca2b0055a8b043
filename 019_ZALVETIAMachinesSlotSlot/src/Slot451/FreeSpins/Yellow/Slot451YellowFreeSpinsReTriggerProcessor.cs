/*
 * Handles a spin that retriggers yellow free spins. It follows the same order as the yellow post
 * processor: busy stop on the footer when a footer view exists, then the awaited double scat
 * processing, then the accumulated win shown in the footer win box. After that it awaits the
 * free-spins start popup, and only when the popup call returns does it put the footer back to idle
 * spin. An exception from any awaited step skips the remaining steps, including the idle reset.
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
using ZALVETIA.Machines.Slot.Slot.Slot451.ScatLogic;
using ZALVETIA.Machines.Slot.Wheel;
using Newtonsoft.Json;
using ZALVETIA.Machines.Slot.Footer;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.FreeSpins.Yellow
{
    public class Slot451YellowFreeSpinsReTriggerProcessor : IFreeSpinsReTriggerProcessor
    {
        public string FreeSpinsType { get; }
        
        private readonly Slot451ScatExecutionController      _scatExecutionController;

        private readonly IFooterWinAmountController              _totalWinController;
        private readonly IResponseProvider<Slot451MaasSpinModel>     _spinModel;
        private readonly ISpinStopFooter                            _footer;
        /// <summary>
        /// Shows the start popup for the retriggered spins; this is the only step that the yellow
        /// post processor does not have.
        /// </summary>
        private readonly IFreeSpinStartPopupController              _freeSpinStartPopupController;
        private readonly Slot451FreeSpinsConfig                     _freeSpinsConfig;

        public Slot451YellowFreeSpinsReTriggerProcessor(
                                                     string                            freeSpinsType,
                                                     Slot451ScatExecutionController scatExecutionController,
                                                     IFooterWinAmountController totalWinController,
                                                     IResponseProvider<Slot451MaasSpinModel> spinModel,
                                                     ISpinStopFooter footer,
                                                     IFreeSpinStartPopupController freeSpinStartPopupController,
                                                     Slot451FreeSpinsConfig freeSpinsConfig
        )
        {
            FreeSpinsType = freeSpinsType;
            _scatExecutionController             = scatExecutionController;
            _totalWinController      = totalWinController;
            _spinModel               = spinModel;
            _footer                  = footer;
            _freeSpinStartPopupController = freeSpinStartPopupController;
            _freeSpinsConfig         = freeSpinsConfig;
        }
        
        
        public async Task ProcessAsync(CancellationToken token)
        {
            // Busy stop is set only when a footer view exists, while the idle reset at the end has
            // no such check.
            if (_footer.SlotFooter != null)
            {
                _footer.ToBusyStop();
            }
            
            // Runs before the win box and the popup, so the popup appears only after this
            // processing has completed.
            await _scatExecutionController.ExecuteDoubleScatProcessAsync(token);
            
            // The accumulated win is on screen before the popup opens, because this call is
            // awaited first.
            await _totalWinController.SetAmountAsync(_spinModel.Current.FreeSpinAccumulatedWin, _freeSpinsConfig.WinBoxAnimationDelay, token);
            
            // Awaited, so the footer remains busy for as long as the popup call runs.
            await _freeSpinStartPopupController.ShowPopupAsync(token);
            
            // Final step; skipped if any awaited call above throws.
            _footer.ToIdleSpin();
        }
    }
}
