using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Shared.Slot.Factory.Components;
using ZALVETIA.Machines.Slot.BootstrapperModules;
using ZALVETIA.Machines.Slot.Slot.Slot236;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    /// <summary>
    /// Builds Slot236 from its module: the game state machine's set with the reel engine as its random wilds take
    /// it and the random wilds. Machines on its form (243) build through the generic form with their own module.
    /// </summary>
    public class Slot236Builder<T> : DynamicGameStateMachineIocBuilder<T> where T : Slot236BuilderModule, new()
    {
        protected Slot236Builder(SlotBootstrapper bootstrapper) : base(bootstrapper)
        {
        }

        protected override void AddComponentsInternal()
        {
            base.AddComponentsInternal();
            Bootstrapper
                .AddComponent<ReelEngineDecoratorComponent>()
                .AddComponent<Slot236RandomWildComponent>();
        }
    }

    public class Slot236Builder : Slot236Builder<Slot236BuilderModule>
    {
        public Slot236Builder(SlotBootstrapper bootstrapper) : base(bootstrapper)
        {
        }
    }
}
