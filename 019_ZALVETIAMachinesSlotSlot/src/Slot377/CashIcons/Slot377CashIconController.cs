using ZALVETIA.Machines.Shared.Slot.MinimalSlotGame.Extras;

namespace ZALVETIA.Machines.Slot.Slot.Slot377.CashIcons
{
    /// <summary>
    /// Slot377's cash icons' controller, as 411's module registers it for the cash icons' component: the icons' texts
    /// showing what each pays at the bet, as the plain controller does (no file gives 377's more).
    /// </summary>
    public class Slot377CashIconController : DefaultCashIconsController
    {
    }
}
