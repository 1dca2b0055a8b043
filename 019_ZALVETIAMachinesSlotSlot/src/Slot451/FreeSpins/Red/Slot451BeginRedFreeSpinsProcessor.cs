/*
 * Prepares the display when a red free-spins round of the type given at construction begins. It
 * resets the custom free-spins indicator to its "default" state and switches the background to its
 * single free-spins look. Both calls are synchronous, so ProcessAsync returns an already completed
 * task and never checks its cancellation token.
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

namespace ZALVETIA.Machines.Slot.Slot.Slot451.FreeSpins.Red
{
    public class Slot451BeginRedFreeSpinsProcessor : IBeginFreeSpinsProcessor
    {
        /// <summary>
        /// Set once from the constructor argument and never changed afterwards.
        /// </summary>
        public string FreeSpinsType { get; }

        private readonly Slot451BackgroundController             _backgroundController;
        private readonly ICustomFreeSpinsIndicatorController  _indicatorController;

        public Slot451BeginRedFreeSpinsProcessor(string                 freeSpinsType,
                                                  Slot451BackgroundController             backgroundController,
                                                  ICustomFreeSpinsIndicatorController  indicatorController
        )
        {
            FreeSpinsType = freeSpinsType;
            _backgroundController = backgroundController;
            _indicatorController  = indicatorController;
        }
        
        public Task ProcessAsync(CancellationToken token)
        {
            // The literal "default" is used here, while the yellow processors take their indicator
            // states from Slot451CustomFreeSpinsIndicatorConfig.
            _indicatorController.CustomState("default");
            _backgroundController.SingleFreeSpins();
            return Task.CompletedTask;
        }
    }
}
