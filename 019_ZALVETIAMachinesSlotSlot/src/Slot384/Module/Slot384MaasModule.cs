/*
 * Wires the machine's server side into Autofac: the API and service, the route and request-data
 * configurations, the answer converters with their registrar, and two writable response holders.
 * Each holder is one shared instance exposed under several interfaces. A model written through the
 * writable interface is therefore the same object that readers get through 424's model type or the
 * common interfaces.
 */
using Autofac;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Maas.Model;
using ZALVETIA.Machines.Shared.Maas.Model.Milestone;
using ZALVETIA.Machines.Shared.Maas.Request.Configuration;
using ZALVETIA.Machines.Shared.Maas.Request.DtoConfiguration;
using ZALVETIA.Machines.Slot.ReelNetAPI;
using ZALVETIA.Machines.Slot.Slot.Slot384.Api;
using ZALVETIA.Machines.Slot.Slot.Slot384.Api.ApiService;
using ZALVETIA.Machines.Slot.Slot.Slot384.Model;
using ZALVETIA.Machines.Slot.Slot.Slot384.Providers;
using ZALVETIA.Machines.Slot.Slot.Slot384.Providers.FreeSpins;
using ZALVETIA.Machines.Slot.Slot.Slot384.Providers.FreeSpinsSelection;
using ZALVETIA.Machines.Slot.Slot.Slot384.Providers.Spin;
using ZALVETIA.Machines.Slot.Slot.Slot384.Providers.StartGame;
using ZALVETIA.Machines.Slot.Slot.Slot384.Services;
using ZALVETIA.Machines.Slot.Slot.Slot424.Model;

namespace ZALVETIA.Machines.Slot.Slot.Slot384.Module
{
    /// <summary>
    /// Slot384's server API (424's MAAS module's form): its API, service, routes,
    /// requests' data and answers' converters, and its models kept one of each, read also as 424's (whose
    /// conditions and workers its builder module takes).
    /// </summary>
    public class Slot384MaasModule : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // ExternallyOwned means the container hands these out but leaves their disposal to
            // whoever resolves them.
            builder.RegisterType<Slot384MaasApi>().As<ISlot384MaasApi>().ExternallyOwned();
            builder.RegisterType<Slot384Service>().As<ISlot384Service>().ExternallyOwned();
            // There is one route configuration for the whole container, so every resolver sees the
            // same NextRoute. The free spins' start controller compares that value with the
            // mode-selection route.
            builder.RegisterType<Slot384MaasRequestConfiguration>().As<IMaasRequestRouteConfiguration>().SingleInstance();
            builder.RegisterType<Slot384MaasRequestDtoConfiguration>().As<IMaasRequestDtoConfiguration>().SingleInstance();

            // The registrar takes the route and response converters below through its constructor,
            // so they must stay registered. Because they are per lifetime scope, each scope gets
            // its own set.
            builder.RegisterType<Slot384MaasProviderRegistrar>().As<IProviderRegistrar>().InstancePerLifetimeScope();
            builder.RegisterType<Slot384StartGameRouteProvider>().InstancePerLifetimeScope();
            builder.RegisterType<Slot384StartGameResponseProvider>().InstancePerLifetimeScope();
            builder.RegisterType<Slot384MaasSpinRouteProvider>().InstancePerLifetimeScope();
            builder.RegisterType<Slot384MaasSpinResponseProvider>().InstancePerLifetimeScope();
            builder.RegisterType<Slot384MaasFreeSpinRouteProvider>().InstancePerLifetimeScope();
            builder.RegisterType<Slot384FreeSpinsSelectionRouteProvider>().InstancePerLifetimeScope();

            // SingleInstance with several As clauses yields one object for every listed service.
            // The start model stored once can then be read as 384's, as 424's, as the common start
            // answer, as the jackpot source or as the milestone source.
            builder.RegisterType<WritableResponseProvider<Slot384MaasStartGameModel>>()
                .As<IResponseProvider<Slot384MaasStartGameModel>>()
                .As<IResponseProvider<Slot424MaasStartGameModel>>()
                .As<IResponseProvider<IStartGameRoutResponse>>()
                .As<IWritableResponseProvider<Slot384MaasStartGameModel>>()
                .As<IResponseProvider<ICommunalJackpotBonusProvider>>()
                .As<IResponseProvider<IStartMilestoneModelProvider>>()
                .SingleInstance();
            // The spin holder works the same way: one stored Slot384MaasSpinModel is read through
            // its own type, 424's model, the base answer and the milestone interface.
            builder.RegisterType<WritableResponseProvider<Slot384MaasSpinModel>>()
                .As<IResponseProvider<Slot384MaasSpinModel>>()
                .As<IResponseProvider<Slot424MaasSpinModel>>()
                .As<IResponseProvider<IBaseMaasResponse>>()
                .As<IResponseProvider<IMilestoneModelProvider>>()
                .As<IWritableResponseProvider<Slot384MaasSpinModel>>()
                .SingleInstance();
        }
    }
}
