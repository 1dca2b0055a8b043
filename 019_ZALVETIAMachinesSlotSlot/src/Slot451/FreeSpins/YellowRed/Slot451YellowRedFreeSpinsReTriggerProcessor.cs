/*
 * Handles a retrigger during combined yellow-red free spins. ProcessAsync sets busy stop on the
 * footer when a footer view exists, awaits the double scat processing and updates the footer win
 * box with the accumulated win. It then awaits the free-spins start popup, switches the footer to
 * busy spin, and awaits the double wheel. The footer is put back to idle spin only after the wheel
 * has finished. The steps run strictly in this order because each one is awaited before the next,
 * so the wheel never overlaps the popup or the win box animation.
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
using ZALVETIA.Machines.Slot.Slot.Slot451.Wheel;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.FreeSpins.YellowRed
{
    public class Slot451YellowRedFreeSpinsReTriggerProcessor : IFreeSpinsReTriggerProcessor
    {
        public string FreeSpinsType { get; }
        
        private readonly ISpinStopFooter                            _footer;
        /// <summary>
        /// Used for the last awaited step, after the start popup.
        /// </summary>
        private readonly Slot451WheelProcessor                      _wheelProcessor;

        private readonly Slot451ScatExecutionController          _scatExecutionController;

        private readonly IFooterWinAmountController                 _totalWinController;
        private readonly IResponseProvider<Slot451MaasSpinModel>         _spinModel;
        
        /// <summary>
        /// Shows the start popup for the retriggered spins before the wheel runs.
        /// </summary>
        private readonly IFreeSpinStartPopupController                  _freeSpinStartPopupController;
        private readonly Slot451FreeSpinsConfig                         _freeSpinsConfig;

        public Slot451YellowRedFreeSpinsReTriggerProcessor(
                                                     string                            freeSpinsType,
                                                     ISpinStopFooter footer,
                                                     Slot451WheelProcessor                  wheelProcessor,
                                                     Slot451ScatExecutionController scatExecutionController,
                                                     IFooterWinAmountController totalWinController,
                                                     IResponseProvider<Slot451MaasSpinModel> spinModel,
                                                     IFreeSpinStartPopupController freeSpinStartPopupController,
                                                     Slot451FreeSpinsConfig freeSpinsConfig
        )
        {
            FreeSpinsType = freeSpinsType;
            _footer                     = footer;
            _wheelProcessor             = wheelProcessor;
            _scatExecutionController         = scatExecutionController;
            _totalWinController         = totalWinController;
            _spinModel                  = spinModel;
            _freeSpinStartPopupController = freeSpinStartPopupController;
            _freeSpinsConfig            = freeSpinsConfig;
        }
        
        
        public async Task ProcessAsync(CancellationToken token)
        {
            // Busy stop is set only when a footer view exists, while the later footer calls run
            // without this check.
            if (_footer.SlotFooter != null)
            {
                _footer.ToBusyStop();
            }
            
            // Must finish before the win box reads the accumulated win from the current model.
            await _scatExecutionController.ExecuteDoubleScatProcessAsync(token);
            
            await _totalWinController.SetAmountAsync(_spinModel.Current.FreeSpinAccumulatedWin, _freeSpinsConfig.WinBoxAnimationDelay, token);
            
            // Awaited, so the footer stays in busy stop for as long as the popup call runs, and
            // the wheel starts only afterwards.
            await _freeSpinStartPopupController.ShowPopupAsync(token);

            // Busy spin replaces busy stop for the wheel phase, so the footer stays busy until the
            // idle reset below.
            _footer.ToBusySpin();

            // The double wheel runs only after both the win box update and the popup have
            // completed.
            await _wheelProcessor.DoubleProcessAsync(token);
            
            // Skipped if any awaited call above throws, which leaves the footer in a busy state.
            _footer.ToIdleSpin();
        }
    }
}
