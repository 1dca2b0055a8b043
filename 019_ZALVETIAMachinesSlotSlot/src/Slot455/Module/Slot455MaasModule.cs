/*
 * Registers the Slot455 API, service, response converter, route configuration and two response
 * providers in an Autofac container. Each provider is a single shared instance exposed under
 * several interfaces, so the writable interface and the read-only interfaces all resolve to the
 * same object.
 */
using Autofac;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Maas.Model;
using ZALVETIA.Machines.Shared.Maas.Request.Configuration;
using ZALVETIA.Machines.Slot.Slot.PierreMaas.Service;
using ZALVETIA.Machines.Slot.Slot.Slot455.Api;
using ZALVETIA.Machines.Slot.Slot.Slot455.Api.ApiService;
using ZALVETIA.Machines.Slot.Slot.Slot455.Model;
using ZALVETIA.Machines.Slot.Slot.Slot455.Services;

namespace ZALVETIA.Machines.Slot.Slot.Slot455.Module
{
    public class Slot455MaasModule : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);
            // ExternallyOwned means Autofac never disposes these instances, so whoever resolves
            // them is responsible for disposing them.
            builder.RegisterType<Slot455MaasApi>().As<ISlot455MaasApi>().ExternallyOwned();
            builder.RegisterType<Slot455Service>().As<ISlot455Service>().ExternallyOwned();
            builder.RegisterType<PierreMaasResponseConverter>().As<IPierreMaasResponseConverter>().ExternallyOwned();
            builder.RegisterType<Slot455MaasRequestConfiguration>().As<IMaasRequestRouteConfiguration>().SingleInstance();

            // Resolving the start-game route or communal jackpot bonus interface returns this same
            // start-game provider, not a separate one.
            builder.RegisterType<WritableResponseProvider<Slot455MaasStartGameModel>>()
                .As<IResponseProvider<Slot455MaasStartGameModel>>()
                .As<IResponseProvider<IStartGameRoutResponse>>()
                .As<IWritableResponseProvider<Slot455MaasStartGameModel>>()
                .As<IResponseProvider<ICommunalJackpotBonusProvider>>()
                .SingleInstance();
            
            // Resolving the base response interface returns this spin provider.
            builder.RegisterType<WritableResponseProvider<Slot455MaasSpinModel>>()
                .As<IResponseProvider<Slot455MaasSpinModel>>()
                .As<IResponseProvider<IBaseMaasResponse>>()
                .As<IWritableResponseProvider<Slot455MaasSpinModel>>()
                .SingleInstance();
        }
    }
}
