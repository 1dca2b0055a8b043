using Autofac;

namespace ZALVETIA.Machines.Shared.Slot.Components.CustomReSpinsIndicator
{
    /// <summary>
    /// The re-spins counter of the slot's scene, as the free spins' counter module registers its own: the counter's
    /// config (a machine registers its own ids; the default names none, so no counter is found) and its controller,
    /// one a scope for both the plain and the reset interface.
    /// </summary>
    public class CustomReSpinsIndicatorModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<DefaultCustomReSpinsIndicatorConfig>().AsSelf().As<ICustomReSpinsIndicatorConfig>().InstancePerLifetimeScope();
            builder.RegisterType<CustomReSpinsWithResetIndicatorController>()
                .As<ICustomReSpinsResetIndicatorController>().As<ICustomReSpinsIndicatorController>()
                .InstancePerLifetimeScope();
        }
    }
}
