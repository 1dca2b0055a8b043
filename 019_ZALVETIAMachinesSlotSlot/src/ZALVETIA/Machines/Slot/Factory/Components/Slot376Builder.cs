/*
 * Closes the generic Slot376 builder over Slot376MaasBuilderModule, so this machine gets the full
 * component setup of Slot376Builder<T> without changes. Because the setup lives in the generic
 * class, a derived builder can supply another module type and override the jackpot and buy-bonus
 * hooks.
 */
using ZALVETIA.Machines.Shared.OutOfcoins;
using ZALVETIA.Machines.Shared.Popups.Paytable;
using ZALVETIA.Machines.Shared.Popups.StartSlot;
using ZALVETIA.Machines.Shared.Slot.Anticipation;
using ZALVETIA.Machines.Shared.Slot.Components.CustomFreeSpinsIndicator;
using ZALVETIA.Machines.Shared.Slot.Components.InfoTooltip;
using ZALVETIA.Machines.Shared.Slot.Factory.Components;
using ZALVETIA.Machines.Shared.Slot.MultiEngine.SlotSwitch;
using ZALVETIA.Machines.Shared.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Slot.Slot311.FakeReels.Component;
using ZALVETIA.Machines.Slot.Slot.Slot376.Features.CashIcons;
using ZALVETIA.Machines.Slot.Slot.Slot376.Features.WildProgressByBet;
using ZALVETIA.Machines.Slot.Slot.Slot376.Module;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    public partial class Slot376Builder : Slot376Builder<Slot376MaasBuilderModule>
    {
        /// <summary>
        /// Only forwards the bootstrapper; all registration happens in the generic base.
        /// </summary>
        public Slot376Builder(SlotBootstrapper bootstrapper) : base(bootstrapper)
        {
        }
    }
}
