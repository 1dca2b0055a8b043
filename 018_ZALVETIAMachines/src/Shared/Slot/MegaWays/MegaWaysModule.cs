using Autofac;

namespace ZALVETIA.Machines.Shared.Slot.MegaWays
{
    /// <summary>
    /// The ways panel and its component; the machine registers its ways' data provider.
    /// </summary>
    public class MegaWaysModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<MegaWaysPanelController>().InstancePerLifetimeScope();
            builder.RegisterType<MegaWaysPanelComponent>().InstancePerLifetimeScope();
        }
    }
}
