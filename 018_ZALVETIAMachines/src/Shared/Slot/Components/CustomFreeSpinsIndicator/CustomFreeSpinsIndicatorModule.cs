using System;
using System.Threading.Tasks;
using Autofac;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;

namespace ZALVETIA.Machines.Shared.Slot.Components.CustomFreeSpinsIndicator
{
    /// <summary>
    /// The free spins counter of the slot's scene: its controller and component, over the counter's config (a machine registers
    /// its own ids; the default names none, so no counter is found), and its workers by the names the machines' modules
    /// resolve them by: the counter shown, set to the free spins left after the free spin that starts, its
    /// extra spins played.
    /// </summary>
    public class CustomFreeSpinsIndicatorModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<DefaultCustomFreeSpinsIndicatorConfig>().AsSelf().As<ICustomFreeSpinsIndicatorConfig>().InstancePerLifetimeScope();
            builder.RegisterType<CustomFreeSpinsIndicatorController>().As<ICustomFreeSpinsIndicatorController>().InstancePerLifetimeScope();
            builder.RegisterType<CustomFreeSpinsIndicatorComponent>().InstancePerLifetimeScope();
            builder.Register(c => Worker(c, indicator => indicator.ShowIndicator(false))).Named<IWorker>("Indicator_Show").InstancePerLifetimeScope();
            builder.Register(c =>
                {
                    var responses = c.Resolve<IResponseProvider<SpinResponse>>();
                    return Worker(c, indicator => indicator.UpdateIndicator(responses.Current.CurrentFreeSpins - 1));
                })
                .Named<IWorker>("Indicator_Update").InstancePerLifetimeScope();
            builder.Register(c => Worker(c, indicator => indicator.PlayExtraSpinsWon())).Named<IWorker>("Indicator_PlayExtraSpins")
                .InstancePerLifetimeScope();
        }

        /// <summary>A worker that does its work on the counter at once.</summary>
        private static IWorker Worker(IComponentContext context, Action<ICustomFreeSpinsIndicatorController> work)
        {
            return new FuncWorker<ICustomFreeSpinsIndicatorController>(context.Resolve<ICustomFreeSpinsIndicatorController>(), (indicator, token) =>
            {
                work(indicator);
                return Task.CompletedTask;
            });
        }
    }
}
