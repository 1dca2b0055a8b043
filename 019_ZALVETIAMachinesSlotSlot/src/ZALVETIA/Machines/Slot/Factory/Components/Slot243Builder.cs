/*
 * Builds Slot243 by reusing Slot236Builder as is, with Slot243BuilderModule as its module type.
 */
using ZALVETIA.Machines.Slot.BootstrapperModules;
namespace ZALVETIA.Machines.Slot.Factory.Components
{
    public class Slot243Builder: Slot236Builder<Slot243BuilderModule>
    {
        public Slot243Builder(SlotBootstrapper bootstrapper) : base(bootstrapper)
        {

        }
    }
}
