using Autofac;
using Slots.Common.API.Model.SocialJackpot;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.SocialJackpotModule.Controller;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.SocialJackpotModule.Data;

namespace ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.SocialJackpotModule.Module
{
    /// <summary>
    /// The social jackpots' common part: their pools from the MAAS start (the panel's items whose data source is social
    /// read them) and their components (one social jackpot's for each name the builder gives).
    /// </summary>
    public class SocialJackpotPanelCommonModule : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<MaasSocialJackpotDataProvider>().As<ISocialJackpotDataProvider>().InstancePerLifetimeScope();
            builder.RegisterType<SocialJackpotPanelComponent>().InstancePerLifetimeScope();
            builder.RegisterType<SocialJackpotComponent>().InstancePerDependency();
        }
    }
}
