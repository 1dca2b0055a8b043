using Autofac;
using ZALVETIA.Machines.Shared.Popups.Jackpot.Controllers;
using ZALVETIA.Machines.Shared.Popups.Jackpot.Data;
using ZALVETIA.Machines.Shared.Popups.Jackpot.Factory;

namespace ZALVETIA.Machines.Shared.Popups.Jackpot.Modules
{
    /// <summary>
    /// The jackpot popups' shared parts, one each in the machine's scope: the won jackpots' queue, its processor, the
    /// controller that shows the first of them, the one that shows a won jackpot at once, and the popup factories by type. The popup types themselves come from
    /// JackpotPopupModule (or a machine's own popup module), the id-to-type mapping from the machine.
    /// </summary>
    public class JackpotPopupCommonModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<JackpotPopupDataQueue>().AsSelf().InstancePerLifetimeScope();
            builder.RegisterType<JackpotPopupProcessor>().As<IJackpotPopupProcessor>().InstancePerLifetimeScope();
            builder.RegisterType<JackpotPopupController>().As<IJackpotPopupController>().InstancePerLifetimeScope();
            builder.RegisterType<JackpotPopupDataController>().As<IJackpotPopupDataController>().InstancePerLifetimeScope();
            builder.RegisterType<JackpotPopupFactoryAggregator>().As<IJackpotPopupFactoryAggregator>().InstancePerLifetimeScope();
        }
    }
}
