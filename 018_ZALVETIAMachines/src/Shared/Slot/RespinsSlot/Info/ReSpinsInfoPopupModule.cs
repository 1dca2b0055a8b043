using Autofac;

namespace ZALVETIA.Machines.Shared.Slot.RespinsSlot.Info
{
    /// <summary>
    /// The re-spins' info popup's registrations. No file shows, resolves or names a re-spins info popup, so the module
    /// registers nothing (as DefaultBuyBonusConfigurationModule); a machine's re-spins module registers it by name.
    /// </summary>
    public class ReSpinsInfoPopupModule : Module
    {
    }
}
