using ZALVETIA.Machines.Shared.Maas.Common;
using ZALVETIA.Machines.Shared.Slot.SlotCommon.GameStateMachine;
using ZALVETIA.Machines.Shared.Slot.SlotCommon.GameStateMachine.State;
using ZALVETIA.Machines.Shared.Slot.SlotCommon.GameStateMachine.Transitions;
using ZALVETIA.Machines.Slot.Factory.Components;

namespace ZALVETIA.Machines.Shared.Slot.Factory.Components
{
    /// <summary>The components every MAAS machine's builder adds last, after its own.</summary>
    public static class MaasComponentsExtensions
    {
        /// <summary>
        /// The workers its modules bind to the machine's states and transitions joined to them, then the machine's
        /// game state machine (the generic one its modules make, its spins asked on its routes) joined to the slot
        /// game, started from the start's spin with them (the features under way that the start tells are recovered
        /// through them), and its start asked on its start route (MaasCommonSlotBuilderModule registers them).
        /// </summary>
        public static SlotBootstrapper ConfigureMaasComponents(this SlotBootstrapper bootstrapper)
        {
            return bootstrapper
                .AddComponent<StateMachineStateComponent>()
                .AddComponent<TransitionComponent>()
                .AddComponent<GenericGameStateMachineComponent>()
                .AddComponent<MaasStartGameRequestor>();
        }
    }
}
