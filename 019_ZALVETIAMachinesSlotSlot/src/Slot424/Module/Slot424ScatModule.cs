using System.Collections.Generic;
using Autofac;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Slot.Slot.Slot409.ScatLogic;
using ZALVETIA.Machines.Slot.Slot.Slot424.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot424.Model;
using ZALVETIA.Machines.Slot.Slot.Slot424.Scat;

namespace ZALVETIA.Machines.Slot.Slot.Slot424.Module
{
    /// <summary>
    /// The scatters' flight into the bowls: the scatter icons of the spin (the icons config's), their flight by the
    /// icons on their reel, its execution and the scatters' prices.
    /// </summary>
    public class Slot424ScatModule : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.Register(c => new Slot424ScatIconsDataProvider(
                    c.Resolve<IResponseProvider<Slot424MaasSpinModel>>(),
                    c.Resolve<Slot424IconsConfig>().ScatterIcons,
                    c.Resolve<IResponseProvider<Slot424MaasStartGameModel>>()))
                .As<ISlotIconsDataProvider>()
                .InstancePerLifetimeScope();
            builder.RegisterType<Slot424ScatAnimationController>()
                .WithParameter((p, c) => p.ParameterType == typeof(List<int>),
                    (p, c) => c.Resolve<Slot424IconsConfig>().IconCountOnReel)
                .InstancePerLifetimeScope();
            builder.RegisterType<Slot424ScatController>().InstancePerLifetimeScope();
            builder.RegisterType<Slot424ScatExecutionController>().InstancePerLifetimeScope();
            builder.RegisterType<Slot424ScatPriceProvider>().InstancePerLifetimeScope();
        }
    }
}
