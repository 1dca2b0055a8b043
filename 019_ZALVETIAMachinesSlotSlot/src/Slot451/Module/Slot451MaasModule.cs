/*
 * Registers Slot451's API, service and response converter as externally owned components, and
 * three singletons: the request route configuration and two response providers, one for the
 * start-game model and one for the spin model. Each provider is one writable instance exposed
 * under several read interfaces, so a value written through the writable interface is what every
 * reader sees.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot451.Module
{
    using Api;
    using Api.ApiService;
    using Autofac;
    using Core.ReelNetAPI;
    using Model;
    using PierreMaas.Service;
    using Services;
    using Shared.Maas.Model;
    using Shared.Maas.Model.Milestone;
    using Shared.Maas.Request.Configuration;

    /// <summary>
    ///     Autofac module which will define all dependencies for Slot451 node
    /// </summary>
    public class Slot451MaasModule : Module
    {
        /// <inheritdoc />
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);

            // API
            builder.RegisterType<Slot451MaasApi>()
                .As<ISlot451MaasApi>()
                .ExternallyOwned();

            // Services
            builder.RegisterType<Slot451Service>()
                .As<ISlot451Service>()
                .ExternallyOwned();

            builder.RegisterType<PierreMaasResponseConverter>()
                .As<IPierreMaasResponseConverter>()
                .ExternallyOwned();

            builder.RegisterType<Slot451MaasRequestConfiguration>()
                .As<IMaasRequestRouteConfiguration>()
                .SingleInstance();

            // One shared instance backs all five services, so code that writes the start-game
            // model and code reading it as a jackpot or milestone provider use the same object.
            builder.RegisterType<WritableResponseProvider<Slot451MaasStartGameModel>>()
                .As<IResponseProvider<Slot451MaasStartGameModel>>()
                .As<IResponseProvider<IStartGameRoutResponse>>()
                .As<IWritableResponseProvider<Slot451MaasStartGameModel>>()
                .As<IResponseProvider<ICommunalJackpotBonusProvider>>()
                .As<IResponseProvider<IStartMilestoneModelProvider>>()
                .SingleInstance();

            // Likewise one spin-model instance serves all five services, so a spin response
            // written once is visible to every reader.
            builder.RegisterType<WritableResponseProvider<Slot451MaasSpinModel>>()
                .As<IResponseProvider<Slot451MaasSpinModel>>()
                .As<IResponseProvider<IBaseMaasResponse>>()
                .As<IResponseProvider<IRouteResponse>>()
                .As<IResponseProvider<IMilestoneModelProvider>>()
                .As<IWritableResponseProvider<Slot451MaasSpinModel>>()
                .SingleInstance();

        }
    }
}
