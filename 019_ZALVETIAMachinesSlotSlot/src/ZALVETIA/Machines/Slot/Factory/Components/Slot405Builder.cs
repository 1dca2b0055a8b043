/*
 * Reuses the Slot369 builder unchanged with Slot405BuilderModule; this class adds and removes no
 * components.
 */
using ZALVETIA.Machines.Slot.Slot.Slot367.Landing;
using ZALVETIA.Machines.Slot.Slot.Slot405;
using ZALVETIA.Machines.Slot.Slot.Slot405.Module;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    public class Slot405Builder : Slot369Builder<Slot405BuilderModule>
    {
        public Slot405Builder(SlotBootstrapper bootstrapper) : base(bootstrapper)
        {
        }
    }
}
