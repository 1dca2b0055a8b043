using Autofac;
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Shared.BootstrapperModules;
using ZALVETIA.Machines.Slot.Factory;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Slot.Slot290;
using ZALVETIA.Machines.Slot.Slot.Slot340.Config;
using ZALVETIA.Machines.Slot.Slot.Slot340.FakeReels;
using ZALVETIA.Machines.Slot.Slot.Slot340.Modules;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.BootstrapperModules
{
    /// <summary>
    /// Wiring for machine 340 (in the form of 222's) over the shared multi-engine registrations:
    /// its slot, its custom config (its mystery icons' replacements), its fake reels' module and its spins' answers split
    /// over its engines. Its free spins' module stays out (its free spins' folder stands in no file).
    /// </summary>
    public class Slot340BuilderModule : MultiEngineComponentsBuilderModule
    {
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);

            builder.Register(c => PostConstructionFactory.Create(() => new Slot290SlotParams())).As<IGraphicsSlotParams>().InstancePerLifetimeScope();
            builder.Register(c => c.Resolve<ISlotConfigManager>().LoadCustomConfig<Slot340Config>(340)).AsSelf()
                .As<ISlot340MysteryReplacementConfig>()
                .InstancePerLifetimeScope();
            builder.RegisterModule<Slot340FakeReelsModule>();
            builder.RegisterType<MultiEngineGameStateMachineComponent>().As<SlotCommon.GameStateMachine.NewGameStateMachineComponent>().InstancePerLifetimeScope();
        }
    }
}
