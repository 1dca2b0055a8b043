/*
 * Registers the machine's MAAS API, service and route configuration with Autofac, and one shared
 * store each for the start answer and the spin answer. Each store is a single instance exposed
 * under several interfaces. A part that writes a model through the writable interface and a part
 * that reads it through a narrower one see the same object. The narrower ones are the start
 * route's response, the base MAAS response and the communal jackpot bonus provider.
 */
using Autofac;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Maas.Model;
using ZALVETIA.Machines.Slot.Slot.Slot450.Api;
using ZALVETIA.Machines.Slot.Slot.Slot450.Api.ApiService;
using ZALVETIA.Machines.Slot.Slot.Slot450.Model;
using ZALVETIA.Machines.Slot.Slot.Slot450.Services;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Module
{
    /// <summary>
    /// The machine's MAAS parts (as 424's and 409's modules of
    /// the same name): its routes' API and service and the stores of its start's and spins'
    /// models that its parts read.
    /// </summary>
    public class Slot450MaasModule : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);
            // ExternallyOwned keeps the container from disposing the API and the service when
            // their scope ends, so their disposal is left to whoever holds them.
            builder.RegisterType<Slot450MaasApi>().As<ISlot450MaasApi>().ExternallyOwned();
            builder.RegisterType<Slot450Service>().As<ISlot450Service>().ExternallyOwned();
            builder.RegisterType<Slot450MaasRequestConfiguration>()
                .As<ZALVETIA.Machines.Shared.Maas.Request.Configuration.IMaasRequestRouteConfiguration>().SingleInstance();

            // The start answer's store is one instance behind all four interfaces, so the jackpot
            // bonus provider reads the same start model the writer filled.
            builder.RegisterType<WritableResponseProvider<Slot450MaasStartGameModel>>()
                .As<IResponseProvider<Slot450MaasStartGameModel>>()
                .As<IResponseProvider<IStartGameRoutResponse>>()
                .As<IWritableResponseProvider<Slot450MaasStartGameModel>>()
                .As<IResponseProvider<ICommunalJackpotBonusProvider>>()
                .SingleInstance();

            builder.RegisterType<WritableResponseProvider<Slot450MaasSpinModel>>()
                .As<IResponseProvider<Slot450MaasSpinModel>>()
                .As<IResponseProvider<IBaseMaasResponse>>()
                .As<IWritableResponseProvider<Slot450MaasSpinModel>>()
                .SingleInstance();
        }
    }
}
