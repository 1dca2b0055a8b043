/*
 * Runs after each yellow free spin stops. ProcessAsync puts the footer into its busy-stop state
 * when a footer view exists, awaits the double scat processing, and shows the round's accumulated
 * win in the footer win box with the configured delay. The footer goes back to idle spin only at
 * the end, so it stays busy while both awaited steps run.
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
    public class Slot451YellowFreeSpinsPostProcessor : IFreeSpinsPostProcessor
    {
        public string FreeSpinsType { get; }
        
        private readonly Slot451ScatExecutionController  _scatExecutionController;

        private readonly IFooterWinAmountController          _totalWinController;
        /// <summary>
        /// Read only after the scat processing has finished, so the win box shows the model's value
        /// at that point.
        /// </summary>
        private readonly IResponseProvider<Slot451MaasSpinModel> _spinModel;
        private readonly ISpinStopFooter                        _footer;
        /// <summary>
        /// Provides WinBoxAnimationDelay for the win box animation.
        /// </summary>
        private readonly Slot451FreeSpinsConfig                 _freeSpinsConfig;

        public Slot451YellowFreeSpinsPostProcessor(
                                                     string                            freeSpinsType,
                                                     Slot451ScatExecutionController scatExecutionController,
                                                     IFooterWinAmountController totalWinController,
                                                     IResponseProvider<Slot451MaasSpinModel> spinModel,
                                                     ISpinStopFooter footer,
                                                     Slot451FreeSpinsConfig freeSpinsConfig
        )
        {
            FreeSpinsType = freeSpinsType;
            _scatExecutionController             = scatExecutionController;
            _totalWinController      = totalWinController;
            _spinModel               = spinModel;
            _footer                  = footer;
            _freeSpinsConfig         = freeSpinsConfig;
        }
        
        
        public async Task ProcessAsync(CancellationToken token)
        {
            // SlotFooter can be null, so busy stop is set only when it exists; ToIdleSpin at the
            // end is called without this check.
            if (_footer.SlotFooter != null)
            {
                _footer.ToBusyStop();
            }
            
            // Awaited before the win box update, so this step completes before the accumulated win
            // is read from the current model.
            await _scatExecutionController.ExecuteDoubleScatProcessAsync(token);
            
            // Shows FreeSpinAccumulatedWin from the current model, not a value computed in this
            // class.
            await _totalWinController.SetAmountAsync(_spinModel.Current.FreeSpinAccumulatedWin, _freeSpinsConfig.WinBoxAnimationDelay, token);
            
            // Reached only if both awaited steps complete; an exception from either leaves the
            // footer in its busy state.
            _footer.ToIdleSpin();
        }
    } 
}
