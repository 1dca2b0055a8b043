using System.Threading.Tasks;
using Autofac;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;

namespace ZALVETIA.Machines.Shared.Slot.Components.CustomReSpinsIndicator
{
    /// <summary>
    /// The re-spins counter of the slot's scene, as the free spins' counter module registers its own: the counter's
    /// config (a machine registers its own ids; the default names none, so no counter is found) and its controller,
    /// one a scope for both the plain and the reset interface; its worker by the name the machines' modules resolve it by
    /// (the counter set to the re-spins left after the re-spin that starts).
    /// </summary>
    public class CustomReSpinsIndicatorModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<DefaultCustomReSpinsIndicatorConfig>().AsSelf().As<ICustomReSpinsIndicatorConfig>().InstancePerLifetimeScope();
            builder.RegisterType<CustomReSpinsWithResetIndicatorController>()
                .As<ICustomReSpinsResetIndicatorController>().As<ICustomReSpinsIndicatorController>()
                .InstancePerLifetimeScope();
            builder.Register(c =>
                {
                    var responses = c.Resolve<IResponseProvider<SpinResponse>>();
                    return new FuncWorker<ICustomReSpinsIndicatorController>(c.Resolve<ICustomReSpinsIndicatorController>(), (indicator, token) =>
                    {
                        indicator.UpdateIndicator(responses.Current.ReSpinCount - 1);
                        return Task.CompletedTask;
                    });
                })
                .Named<IWorker>("Respins_Indicator_Update").InstancePerLifetimeScope();
        }
    }
}
