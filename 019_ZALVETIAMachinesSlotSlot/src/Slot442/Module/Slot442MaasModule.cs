/*
 * Registers the Slot442 server-communication pieces with Autofac. The API, the service and a
 * response converter are registered as externally owned types, and the request route configuration
 * as one shared instance. There is also one writable response provider each for the start-game
 * model and the spin model. Each provider is a single instance exposed under several interfaces,
 * so the writable interface and every reader interface resolve to the same object.
 */
using Autofac;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Maas.Model;
using ZALVETIA.Machines.Shared.Maas.Request.Configuration;
using ZALVETIA.Machines.Slot.Slot.PierreMaas.Service;
using ZALVETIA.Machines.Slot.Slot.Slot442.Api;
using ZALVETIA.Machines.Slot.Slot.Slot442.Api.ApiService;
using ZALVETIA.Machines.Slot.Slot.Slot442.Model;
using ZALVETIA.Machines.Slot.Slot.Slot442.Services;

namespace ZALVETIA.Machines.Slot.Slot.Slot442.Module
{
    /// <summary>
    /// This module contain all the slot setup components.
    /// Add or remove lines to affect the slot behavior. 
    /// </summary>
    public class Slot442MaasModule : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);

            // ExternallyOwned keeps the container from disposing these three when a scope or the
            // container is disposed, so their owner must dispose them if they need it.
            builder.RegisterType<Slot442MaasApi>().As<ISlot442MaasApi>().ExternallyOwned();
            builder.RegisterType<Slot442Service>().As<ISlot442Service>().ExternallyOwned();
            builder.RegisterType<PierreMaasResponseConverter>().As<IPierreMaasResponseConverter>().ExternallyOwned();
            builder.RegisterType<Slot442MaasRequestConfiguration>().As<IMaasRequestRouteConfiguration>().SingleInstance();

            // start/spin
            builder.RegisterType<WritableResponseProvider<Slot442MaasStartGameModel>>()
                .As<IResponseProvider<Slot442MaasStartGameModel>>()
                .As<IResponseProvider<IStartGameRoutResponse>>()
                .As<IResponseProvider<Shared.Slot.AverageBet.AverageBetInfo.IStartGameAverageBetInfoModel>>()
                .As<IWritableResponseProvider<Slot442MaasStartGameModel>>()
                .SingleInstance();

            // The spin provider follows the start provider's pattern: its four services share one
            // instance, so readers of the base response or the average-bet info get the object
            // that the writable interface fills.
            builder.RegisterType<WritableResponseProvider<Slot442MaasSpinModel>>()
                .As<IResponseProvider<Slot442MaasSpinModel>>()
                .As<IResponseProvider<IBaseMaasResponse>>()
                .As<IResponseProvider<Shared.Slot.AverageBet.AverageBetInfo.ISpinAverageBetInfoModel>>()
                .As<IWritableResponseProvider<Slot442MaasSpinModel>>()
                .SingleInstance();
        }
    }
}
