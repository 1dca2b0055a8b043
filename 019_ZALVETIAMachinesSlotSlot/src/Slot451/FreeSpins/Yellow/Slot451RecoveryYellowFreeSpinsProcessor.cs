/*
 * Restores the yellow double free-spins presentation when a round is resumed rather than started.
 * ProcessAsync applies the double background and fills the double-mode reel engines with random
 * regular icons. It then sets the indicator to the config's DoubleDefaultState and switches to
 * DoubleFreeSpinsMode. Unlike the begin processor for the same type, it leaves the spin response's
 * view reels untouched and uses the default indicator state instead of the win state.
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

namespace ZALVETIA.Machines.Slot.Slot.Slot451.FreeSpins.Yellow
{
    public class Slot451RecoveryYellowFreeSpinsProcessor : IRecoveryFreeSpinsProcessor
    {
        public string FreeSpinsType { get; }

        private readonly Slot451CustomFreeSpinsIndicatorConfig      _customFreeSpinsIndicatorConfig;
        private readonly ICustomFreeSpinsIndicatorController     _indicatorController;

        private readonly Slot451SwitcherConfig _switcherConfig;

        private readonly IMultiModeSlotSwitcher _multiModeSlotSwitcher;
        private readonly Slot451BackgroundController _backgroundController;
        /// <summary>
        /// Despite the field name, it fills whichever mode it is given; here it is always given the
        /// double free-spins mode.
        /// </summary>
        private readonly Slot451RandomIconsSetter _baseGameIconsSetter;
        

        public Slot451RecoveryYellowFreeSpinsProcessor(
                                                     string                            freeSpinsType,
                                                     Slot451SwitcherConfig switcherConfig,
                                                     IMultiModeSlotSwitcher multiModeSlotSwitcher,
                                                     Slot451BackgroundController backgroundController,
                                                     ICustomFreeSpinsIndicatorController indicatorController,
                                                     Slot451CustomFreeSpinsIndicatorConfig      customFreeSpinsIndicatorConfig,
                                                     Slot451RandomIconsSetter baseGameIconsSetter
        )
        {
            FreeSpinsType = freeSpinsType;
            _switcherConfig         = switcherConfig;
            _multiModeSlotSwitcher  = multiModeSlotSwitcher;
            _backgroundController   = backgroundController;
            _indicatorController    = indicatorController;
            _customFreeSpinsIndicatorConfig     = customFreeSpinsIndicatorConfig;
            _baseGameIconsSetter = baseGameIconsSetter;
        }
        
        
        /// <summary>
        /// Completes synchronously; the cancellation token is never checked.
        /// </summary>
        public Task ProcessAsync(CancellationToken token)
        {
            _backgroundController.DoubleFreeSpins();
            _baseGameIconsSetter.SetRandomIcons(_switcherConfig.DoubleFreeSpinsMode);
            // DoubleDefaultState is used here, while a fresh start sets DoubleWinState.
            _indicatorController.CustomState(_customFreeSpinsIndicatorConfig.DoubleDefaultState);
            // Switching comes last, after icons, background and indicator are ready, which is the
            // same final step as in the begin processor.
            _multiModeSlotSwitcher.Switch(_switcherConfig.DoubleFreeSpinsMode);

            return Task.CompletedTask;
        }
    }
}
