/*
 * Registers the Slot417 types with an Autofac container. The API, the service and the shared
 * response converter get a new instance on each resolve, and the container leaves their disposal
 * to the caller. The route configuration and the two writable response providers are single shared
 * instances. Each provider is exposed under several interfaces, so code that writes a start-game
 * or spin model and code that reads it through a base or award-zone interface reach the same
 * object.
 */
using Autofac;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Maas.Model;
using ZALVETIA.Machines.Shared.Maas.Request.Configuration;
using ZALVETIA.Machines.Shared.Slot.AwardZone.Model;
using ZALVETIA.Machines.Slot.Slot.PierreMaas.Service;
using ZALVETIA.Machines.Slot.Slot.Slot417.Api;
using ZALVETIA.Machines.Slot.Slot.Slot417.Api.ApiService;
using ZALVETIA.Machines.Slot.Slot.Slot417.Model;
using ZALVETIA.Machines.Slot.Slot.Slot417.Services;

namespace ZALVETIA.Machines.Slot.Slot.Slot417.Module
{
    public class Slot417MaasModule : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);


            // ExternallyOwned stops the container from disposing these instances, so whoever
            // resolves them must do it.
            builder.RegisterType<Slot417MaasApi>().As<ISlot417MaasApi>().ExternallyOwned();
            builder.RegisterType<Slot417Service>().As<ISlot417Service>().ExternallyOwned();

            //Converter for Start Game Model
            builder.RegisterType<PierreMaasResponseConverter>().As<IPierreMaasResponseConverter>()
                .ExternallyOwned();

            //Configuration Provider
            builder.RegisterType<Slot417MaasRequestConfiguration>().As<IMaasRequestRouteConfiguration>()
                .SingleInstance();

            //Response Writable provider

            //Start Game Provider Startup
            builder.RegisterType<WritableResponseProvider<Slot417MaasStartGameModel>>()
                .As<IResponseProvider<Slot417MaasStartGameModel>>()
                .As<IResponseProvider<IStartGameRoutResponse>>()
                .As<IResponseProvider<IStartGameAwardZoneResponse>>()
                .As<IWritableResponseProvider<Slot417MaasStartGameModel>>()
                .SingleInstance();

            //Spin Game Provider Startup
            builder.RegisterType<WritableResponseProvider<Slot417MaasSpinModel>>()
                .As<IResponseProvider<Slot417MaasSpinModel>>()
                .As<IResponseProvider<IBaseMaasResponse>>()
                .As<IResponseProvider<ISpinAwardZoneResponse>>()
                .As<IWritableResponseProvider<Slot417MaasSpinModel>>()
                .SingleInstance();
        }
    }
}
