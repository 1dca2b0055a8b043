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
        /// The machine's game state machine (the generic one its modules make, its spins asked on its routes)
        /// joined to the slot game, the workers its modules bind to the machine's states and transitions joined to
        /// them, and its start asked on its start route (MaasCommonSlotBuilderModule registers them).
        /// </summary>
        public static SlotBootstrapper ConfigureMaasComponents(this SlotBootstrapper bootstrapper)
        {
            return bootstrapper
                .AddComponent<GenericGameStateMachineComponent>()
                .AddComponent<StateMachineStateComponent>()
                .AddComponent<TransitionComponent>()
                .AddComponent<MaasStartGameRequestor>();
        }
    }
}
