using ZALVETIA.Machines.Shared.Slot.Factory.Components;
using ZALVETIA.Machines.Shared.Slot.MultiEngine.SlotSwitch;
using ZALVETIA.Machines.Slot.BootstrapperModules;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.EnvironmentComponents;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    /// <summary>
    /// Builds Slot290 from its module (in the form of 222's and 451's builders): the
    /// multi-engine game state machine's set without the common wild activator, its default reel engine first, and its
    /// slot switcher's modes made once the slot stands.
    /// </summary>
    public class Slot290Builder : MultiEngineGameStateMachineIocBuilder<Slot290BuilderModule>
    {
        public Slot290Builder(SlotBootstrapper bootstrapper) : base(bootstrapper)
        {
        }

        protected override void AddComponentsInternal()
        {
            base.AddComponentsInternal();
            Bootstrapper.RemoveComponent<CommonWildActivatorComponent>();
            Bootstrapper
                .AddComponent<MultiEngineDefaultReelEngineComponent>(0)
                .AddComponent<MultiModeSwitcherInitComponent>();
        }
    }
}
