using Autofac;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.Common.Data.Panel;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.Common.Panel.Controller;

namespace ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.JackpotModule.Module
{
    /// <summary>The jackpot panel a MAAS machine's jackpot module builds on: its amounts (from the machine's calculators) and its controller.</summary>
    public class JackpotPanelCommonModule : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<JackpotPanelDataProvider>().As<IJackpotPanelDataProvider>().InstancePerLifetimeScope();
            builder.RegisterType<JackpotPanelController>().As<IJackpotPanelController>().InstancePerLifetimeScope();
        }
    }
}
