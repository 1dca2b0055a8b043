/*
 * Inherits Slot236BuilderModule's registrations and overrides only MachineId, returning 243.
 */
namespace ZALVETIA.Machines.Slot.BootstrapperModules
{
    public class Slot243BuilderModule : Slot236BuilderModule
    {
        protected override int MachineId => 243;
    }
}
