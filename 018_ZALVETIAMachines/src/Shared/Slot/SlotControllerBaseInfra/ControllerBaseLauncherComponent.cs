using System.Collections.Generic;
using ZALVETIA.Machines.Slot.Components;

namespace ZALVETIA.Machines.Shared.Slot.SlotControllerBaseInfra
{
    /// <summary>
    /// Launches the slot's controllers that the machine's modules register (ISlotControllerFactory) once the slot has
    /// started, in their order; the machines' builders move it before the footer so that they are launched first.
    /// </summary>
    public class ControllerBaseLauncherComponent : SlotComponent
    {
        private readonly IEnumerable<ISlotControllerFactory> _factories;

        public ControllerBaseLauncherComponent(IEnumerable<ISlotControllerFactory> factories)
        {
            _factories = factories;
        }

        public override void Initialize()
        {
            base.Initialize();
            foreach (var factory in _factories)
            {
                factory.Launch();
            }
        }
    }
}
