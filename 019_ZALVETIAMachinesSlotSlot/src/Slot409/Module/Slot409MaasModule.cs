/*
 * Wires the server-communication layer for this slot: the API client, service and response
 * converter, the request route configuration, and two writable response providers. Those providers
 * hold the last start-game and spin models. Each provider is one shared instance behind several
 * interfaces, so whatever is written through the writable interface is what readers of that model
 * receive.
 */
using Autofac;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Maas.Request.Configuration;
using ZALVETIA.Machines.Slot.Slot.Slot409.Api.ApiService;
using ZALVETIA.Machines.Slot.Slot.Slot409.Api.Dto;
using ZALVETIA.Machines.Slot.Slot.Slot409.Model;
using ZALVETIA.Machines.Slot.Slot.PierreMaas.Service;
using ZALVETIA.Machines.Slot.Slot.Slot409.Services;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.Module
{
    public class Slot409MaasModule : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);

            // ExternallyOwned means the container does not dispose these. With no lifetime set
            // they use Autofac's default, a new instance per dependency.
            builder.RegisterType<Slot409MaasApi>().As<ISlot409MaasApi>().ExternallyOwned();
            builder.RegisterType<Slot409Service>().As<ISlot409Service>().ExternallyOwned();
            builder.RegisterType<PierreMaasResponseConverter>().As<IPierreMaasResponseConverter>().ExternallyOwned();
            // The route configuration is a single shared instance for the whole container.
            builder.RegisterType<Slot409MaasRequestConfiguration>().As<IMaasRequestRouteConfiguration>().SingleInstance();

            // One singleton is exposed as reader, writer and communal jackpot bonus reader. A
            // model written through IWritableResponseProvider is what both reader views return.
            builder
                .RegisterType<WritableResponseProvider<Slot409MaasStartGameModel>>()
                .As<IResponseProvider<Slot409MaasStartGameModel>>()
                .As<IResponseProvider<Shared.Maas.Model.ICommunalJackpotBonusProvider>>()
                .As<IWritableResponseProvider<Slot409MaasStartGameModel>>()
                .SingleInstance();

            // Spin model provider, likewise one instance shared by reader and writer.
            builder
                .RegisterType<WritableResponseProvider<Slot409MaasSpinModel>>()
                .As<IResponseProvider<Slot409MaasSpinModel>>()
                .As<IWritableResponseProvider<Slot409MaasSpinModel>>()
                .SingleInstance();
        }
    }
}
