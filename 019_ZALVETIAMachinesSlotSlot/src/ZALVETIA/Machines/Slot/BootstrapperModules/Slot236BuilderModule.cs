using Autofac;
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Shared.BootstrapperModules;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.Slot.Slot236;

namespace ZALVETIA.Machines.Slot.BootstrapperModules
{
    /// <summary>
    /// Wiring for machine 236 (and those that take it under their own id, as 243): the game state machine's set,
    /// the machine's custom config loaded for its id, the reel engine as its random wilds take it and the random
    /// wilds' component.
    /// </summary>
    public class Slot236BuilderModule : DynamicGameStateMachineBuilderModule
    {
        /// <summary>The id the machine's custom config is loaded for.</summary>
        protected virtual int MachineId => 236;

        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);

            builder.Register(c => c.Resolve<ISlotConfigManager>().LoadCustomConfig<Slot236Config>(MachineId))
                .As<ISlot236Config>().InstancePerLifetimeScope();
            builder.RegisterType<ReelEngineDecoratorComponent>().AsSelf().As<IReelEngine>().InstancePerLifetimeScope();
            builder.RegisterType<Slot236RandomWildComponent>().InstancePerLifetimeScope();
        }
    }
}
