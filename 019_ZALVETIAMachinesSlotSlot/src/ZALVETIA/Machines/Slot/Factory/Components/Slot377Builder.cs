/*
 * Closes the generic Slot377 builder over Slot377MaasBuilderModule without adding components.
 */
using ZALVETIA.Machines.Slot.Slot.Slot377.Module;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    public class Slot377Builder : Slot377Builder<Slot377MaasBuilderModule>
    {
        public Slot377Builder(SlotBootstrapper bootstrapper) : base(bootstrapper)
        {
        }
    }
}
