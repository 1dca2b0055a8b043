/*
 * Sets up the double free-spins mode when a yellow round begins. ProcessAsync first widens the
 * current spin response's view reels through ExtendGameFields(2) and stores the result back on
 * that response. It then changes the background and the indicator state, fills every reel engine
 * of the double mode with random regular icons, and finally switches the multi-mode slot to that
 * mode. The icon setter and the switcher both receive DoubleFreeSpinsMode from
 * Slot451SwitcherConfig, so those two calls must keep using the same mode number. Every step is
 * synchronous and the token is not used.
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
using ZALVETIA.Machines.Slot.Slot.Slot451.ScatLogic;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.FreeSpins.Yellow
{
    public class Slot451BeginYellowFreeSpinsProcessor : IBeginFreeSpinsProcessor
    {
        public string FreeSpinsType { get; }

        private readonly Slot451RandomIconsSetter                _iconsSetter;
        private readonly Slot451CustomFreeSpinsIndicatorConfig      _customFreeSpinsIndicatorConfig;
        private readonly ICustomFreeSpinsIndicatorController     _indicatorController;

        private readonly Slot451SwitcherConfig _switcherConfig;

        private readonly IMultiModeSlotSwitcher _multiModeSlotSwitcher;
        private readonly Slot451BackgroundController _backgroundController;

        /// <summary>
        /// Gives access to the current spin response; this class only reads and reassigns its
        /// ViewReels.
        /// </summary>
        private readonly IResponseProvider<SpinResponse> _responseProvider;

        public Slot451BeginYellowFreeSpinsProcessor(string                            freeSpinsType,
                                                     Slot451RandomIconsSetter                iconsSetter,
                                                     Slot451CustomFreeSpinsIndicatorConfig      customFreeSpinsIndicatorConfig,
                                                     Slot451SwitcherConfig switcherConfig,
                                                     IMultiModeSlotSwitcher multiModeSlotSwitcher,
                                                     Slot451BackgroundController backgroundController,
                                                     IResponseProvider<SpinResponse> responseProvider,
                                                     ICustomFreeSpinsIndicatorController indicatorController
        )
        {
            _iconsSetter               = iconsSetter;
            _customFreeSpinsIndicatorConfig     = customFreeSpinsIndicatorConfig;
            _switcherConfig         = switcherConfig;
            _multiModeSlotSwitcher  = multiModeSlotSwitcher;
            _backgroundController   = backgroundController;
            _responseProvider       = responseProvider;
            _indicatorController    = indicatorController;
            FreeSpinsType = freeSpinsType;
        }
        
        
        public Task ProcessAsync(CancellationToken token)
        {
            // The extended reels are assigned back to Current, so any code that reads this
            // response later sees the wider field rather than the original one.
            _responseProvider.Current.ViewReels = _responseProvider.Current.ViewReels.ExtendGameFields(2);
            
            _backgroundController.DoubleFreeSpins();

            // Uses the win state of the double indicator, whereas recovery of the same round uses
            // DoubleDefaultState.
            _indicatorController.CustomState(_customFreeSpinsIndicatorConfig.DoubleWinState);
            
            // Icons are placed before Switch, so the engines of the double mode already hold
            // random regular icons when that mode becomes active.
            _iconsSetter.SetRandomIcons(_switcherConfig.DoubleFreeSpinsMode);
            _multiModeSlotSwitcher.Switch(_switcherConfig.DoubleFreeSpinsMode);
            
            return Task.CompletedTask;
        }
    } 
}
