using Autofac;
using ZALVETIA.Machines.Shared.Maas.Providers;
using ZALVETIA.Machines.Shared.Maas.Request;
using ZALVETIA.Machines.Shared.Maas.Request.Builder;
using ZALVETIA.Machines.Shared.Maas.Request.Configuration;
using ZALVETIA.Machines.Shared.Maas.Response.Processing;
using ZALVETIA.Machines.Shared.Maas.Services;

namespace ZALVETIA.Machines.Shared.Maas.Modules
{
    /// <summary>
    /// What every MAAS machine's module takes in: the routes' request and body builders' factories,
    /// the requests' guids, the field's and combinations' converters, the routes' handling of an answer got
    /// outside their requests (IRawResponseProcessor, the machine's route configuration), the machine's bets
    /// by their tokens (the session's request conveyor is the host's to register).
    /// </summary>
    public class MaasCommonSlotBuilderModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);
            builder.RegisterType<RequestGuidManager>().As<IRequestGuidManager>().InstancePerLifetimeScope();
            builder.RegisterType<MaasRequestBuilderFactory>().InstancePerLifetimeScope();
            builder.RegisterType<MaasRequestDtoBuilderFactory>().InstancePerLifetimeScope();
            builder.RegisterType<ViewReelsProvider>().InstancePerLifetimeScope();
            builder.RegisterType<WinLinesBuilder>().As<IWinLinesBuilder>().InstancePerDependency();
            builder.RegisterType<WinLinesProvider>().InstancePerLifetimeScope();
            builder.RegisterType<MaasBetService>().As<IMaasBetService>().InstancePerLifetimeScope();
            builder.Register(c => (IRawResponseProcessor)c.Resolve<IMaasRequestRouteConfiguration>()).As<IRawResponseProcessor>().InstancePerLifetimeScope();
        }
    }
}
