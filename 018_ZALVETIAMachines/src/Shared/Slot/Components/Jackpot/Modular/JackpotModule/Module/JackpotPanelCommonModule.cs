using Autofac;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.Common.Component;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.Common.Data.Panel;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.Common.Panel.Animation;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.Common.Panel.Controller;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.Common.Panel.Switcher;

namespace ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.JackpotModule.Module
{
    /// <summary>
    /// The jackpot panel a MAAS machine's jackpot module builds on: its amounts (from the machine's calculators), its
    /// controller, its items' states, the switch between its panels and its component.
    /// </summary>
    public class JackpotPanelCommonModule : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<JackpotPanelDataProvider>().As<IJackpotPanelDataProvider>().InstancePerLifetimeScope();
            builder.RegisterType<JackpotPanelController>().As<IJackpotPanelController>().InstancePerLifetimeScope();
            builder.RegisterType<JackpotPanelItemAnimationController>().AsSelf().InstancePerLifetimeScope();
            builder.RegisterType<ActiveJackpotPanelController>().As<IActiveJackpotPanelController>().InstancePerLifetimeScope();
            builder.RegisterType<JackpotPanelComponent>().InstancePerLifetimeScope();
        }
    }
}
