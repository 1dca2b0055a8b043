using Autofac;

namespace ZALVETIA.Machines.Shared.Slot.Components.CustomFreeSpinsIndicator
{
    /// <summary>
    /// The free spins counter of the slot's scene: its controller and component, over the counter's config (a machine registers
    /// its own ids; the default names none, so no counter is found).
    /// </summary>
    public class CustomFreeSpinsIndicatorModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<DefaultCustomFreeSpinsIndicatorConfig>().AsSelf().As<ICustomFreeSpinsIndicatorConfig>().InstancePerLifetimeScope();
            builder.RegisterType<CustomFreeSpinsIndicatorController>().As<ICustomFreeSpinsIndicatorController>().InstancePerLifetimeScope();
            builder.RegisterType<CustomFreeSpinsIndicatorComponent>().InstancePerLifetimeScope();
        }
    }
}
