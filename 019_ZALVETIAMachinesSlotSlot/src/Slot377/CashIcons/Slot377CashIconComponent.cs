using ZALVETIA.Machines.Shared.Slot.Components.CashIcons;
using ZALVETIA.Machines.Slot.Slot.Slot417.Configs;

namespace ZALVETIA.Machines.Slot.Slot.Slot377.CashIcons
{
    /// <summary>
    /// Slot377's cash icons (its builder adds the component, 411's module registers it by type): the config's cash
    /// icons registered with the cash icons' controller at their pay table's prices, shown at the bet.
    /// </summary>
    public class Slot377CashIconComponent : CashIconsComponent
    {
        public Slot377CashIconComponent(ICashIconsController<CashIconItem> cashIconsController, Slot417IconsConfig iconsConfig)
            : base(cashIconsController, iconsConfig.CashIcons)
        {
        }
    }
}
