using Autofac;
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Shared.BootstrapperModules;
using ZALVETIA.Machines.Shared.Slot.MultiEngine.SlotSwitch;
using ZALVETIA.Machines.Slot.Factory;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.MultiEngine.SlotSwitch;
using ZALVETIA.Machines.Slot.Slot.Slot290;
using ZALVETIA.Machines.Slot.Slot.Slot290.Config;
using ZALVETIA.Machines.Slot.Slot.Slot290.Config.Switcher;
using ZALVETIA.Machines.Slot.Slot.Slot290.Slot;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.BootstrapperModules
{
    /// <summary>
    /// Wiring for machine 290 (in the form of 222's) over the shared multi-engine registrations:
    /// its slot, its custom config (its switcher's modes), its own slot switcher and its spins' answers split over its
    /// engines. Its re-spin feature's module stays out (its re-spins' folder stands in no file).
    /// </summary>
    public class Slot290BuilderModule : MultiEngineComponentsBuilderModule
    {
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);

            builder.Register(c => PostConstructionFactory.Create(() => new Slot290SlotParams())).As<IGraphicsSlotParams>().InstancePerLifetimeScope();
            builder.Register(c => c.Resolve<ISlotConfigManager>().LoadCustomConfig<Slot290Config>(290)).AsSelf()
                .As<ISlot290SwitcherConfig>()
                .InstancePerLifetimeScope();
            builder.RegisterType<Slot290SlotSwitcher>().As<MultiModeSlotSwitcherBase>().As<IMultiModeSlotSwitcher>().InstancePerLifetimeScope();
            builder.RegisterType<MultiModeSwitcherInitComponent>().InstancePerLifetimeScope();
            builder.RegisterType<MultiEngineGameStateMachineComponent>().As<SlotCommon.GameStateMachine.NewGameStateMachineComponent>().InstancePerLifetimeScope();
        }
    }
}
