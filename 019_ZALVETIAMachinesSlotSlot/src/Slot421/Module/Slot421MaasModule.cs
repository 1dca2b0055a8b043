/*
 * Registers the Slot421 API, service, response converter and request route configuration, plus two
 * container-wide writable response providers. The API, service and converter are created per
 * resolve and are not disposed by the container.
 */
using Autofac;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Maas.Model;
using ZALVETIA.Machines.Shared.Maas.Request.Configuration;
using ZALVETIA.Machines.Slot.Slot.PierreMaas.Service;
using ZALVETIA.Machines.Slot.Slot.Slot421.Api;
using ZALVETIA.Machines.Slot.Slot.Slot421.Api.ApiService;
using ZALVETIA.Machines.Slot.Slot.Slot421.Model;
using ZALVETIA.Machines.Slot.Slot.Slot421.Services;

namespace ZALVETIA.Machines.Slot.Slot.Slot421.Module
{
    public class Slot421MaasModule : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);
            builder.RegisterType<Slot421MaasApi>().As<ISlot421MaasApi>().ExternallyOwned();
            builder.RegisterType<Slot421Service>().As<ISlot421Service>().ExternallyOwned();
            builder.RegisterType<PierreMaasResponseConverter>().As<IPierreMaasResponseConverter>().ExternallyOwned();
            builder.RegisterType<Slot421MaasRequestConfiguration>().As<IMaasRequestRouteConfiguration>().SingleInstance();
            // One start-game provider instance serves as reader, writer and
            // ICommunalJackpotBonusProvider response provider, so data written through the
            // writable interface is seen through the others.
            builder.RegisterType<WritableResponseProvider<Slot421MaasStartGameModel>>().As<IResponseProvider<Slot421MaasStartGameModel>>().As<IWritableResponseProvider<Slot421MaasStartGameModel>>().As<IResponseProvider<ICommunalJackpotBonusProvider>>().SingleInstance();
            builder.RegisterType<WritableResponseProvider<Slot421MaasSpinModel>>().As<IResponseProvider<Slot421MaasSpinModel>>().As<IWritableResponseProvider<Slot421MaasSpinModel>>().SingleInstance();
        }
    }
}
