/*
 * Registers the six environment decorator components on a SlotBootstrapper in a single call. It
 * returns the same bootstrapper, so a caller can keep chaining further registrations.
 */
using ZALVETIA.Machines.Slot.Factory.Components;

namespace ZALVETIA.Machines.Shared.Slot.EnvironmentComponents
{
    public static class SlotEnvironmentExtensions
    {
        public static SlotBootstrapper AddEnvironmentComponents(this SlotBootstrapper bootstrapper)
        {
            // The components are added in the order they are listed, through chained AddComponent
            // calls.
            bootstrapper
                .AddComponent<ReelEngineDecoratorComponent>()
                .AddComponent<GameStateMachineDecoratorComponent>()
                .AddComponent<SpinStopFooterDecoratorComponent>()
                .AddComponent<SlotSceneProviderDecoratorComponent>()
                .AddComponent<IconModelDecoratorComponent>()
                .AddComponent<SlotCancellationDecoratorComponent>();
            
            return bootstrapper;
        }
    }
}
