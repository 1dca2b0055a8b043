/*
 * Defers creating an AbstractSystem until Initialize, which reads the Lazy value and registers the
 * system with it.
 */
using ZALVETIA.Machines.Slot.Components;
using Evtero.Entities;
using System;

namespace ZALVETIA.Machines.Slot.SlotCommon
{
    public class AdditionalSystemComponent : SlotComponent
    {
        private Lazy<AbstractSystem> system;

        public AdditionalSystemComponent(Lazy<AbstractSystem> system)
        {
            this.system = system;
        }

        public override void Initialize()
        {
            system.Value.Register();
        }
    }
}
