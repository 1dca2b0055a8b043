using ZALVETIA.Machines.Slot.Common.Infra;
using ZALVETIA.Machines.Slot.Components;

namespace ZALVETIA.Machines.Shared.Slot.EnvironmentComponents
{
    /// <summary>Passes the slot's state (free spins, auto spins) on as ISlotStateProvider.</summary>
    public class SlotStateProviderDecoratorComponent : SlotComponent, ISlotStateProvider
    {
        public bool IsFreespins => MachineEnvironment.SlotState.IsFreespins;

        public bool IsAutospins => MachineEnvironment.SlotState.IsAutospins;
    }
}
