using Autofac;
using ZALVETIA.Machines.Managers;
using ZALVETIA.Machines.Shared.Managers;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;

namespace ZALVETIA.Machines.Shared.Slot.AverageBet.AverageBetInfo
{
    /// <summary>
    /// The average bet a MAAS machine's server tells: the machine's bet
    /// manager on it, as the other MAAS modules register it, the component that shows it and the worker that applies it
    /// ("ApplyAverageBetWorker", as the machines' workers resolve it) and the one that gives the player's bet back ("ClearAverageBetWorker").
    /// </summary>
    public class AverageBetInfoModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<MaasAverageBetManager>().AsSelf().As<GameFeatureManager>().InstancePerLifetimeScope();
            builder.RegisterType<AverageBetInfoLogicComponent>().InstancePerLifetimeScope();
            builder.RegisterType<ApplyAverageBetWorker>().Named<IWorker>("ApplyAverageBetWorker").InstancePerLifetimeScope();
            builder.RegisterType<ClearAverageBetWorker>().Named<IWorker>("ClearAverageBetWorker").InstancePerLifetimeScope();
        }
    }
}
