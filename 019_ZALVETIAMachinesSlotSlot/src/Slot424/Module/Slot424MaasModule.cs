/*
 * An Autofac module that registers the Slot424 MAAS API, the game service, the response converter,
 * the request route configuration and two response holders, one for the start-game model and one
 * for the spin model. Each holder is registered under several interfaces, so parts that write a
 * response and parts that read it through a narrower interface all reach the same object.
 */
using Autofac;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Maas.Model;
using ZALVETIA.Machines.Slot.Slot.PierreMaas.Service;
using ZALVETIA.Machines.Slot.Slot.Slot424.Api;
using ZALVETIA.Machines.Slot.Slot.Slot424.Api.ApiService;
using ZALVETIA.Machines.Slot.Slot.Slot424.Model;
using ZALVETIA.Machines.Slot.Slot.Slot424.Services;

namespace ZALVETIA.Machines.Slot.Slot.Slot424.Module
{
    public class Slot424MaasModule : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);
            // ExternallyOwned means Autofac never disposes these instances when their lifetime
            // scope ends; whoever resolves them is responsible for disposing them.
            builder.RegisterType<Slot424MaasApi>()
                .As<ISlot424MaasApi>()
                .ExternallyOwned();

            builder.RegisterType<Slot424Service>()
                .As<ISlot424Service>()
                .ExternallyOwned();

            builder.RegisterType<PierreMaasResponseConverter>()
                .As<IPierreMaasResponseConverter>()
                .ExternallyOwned();

            builder.RegisterType<Slot424MaasRequestConfiguration>()
                .As<ZALVETIA.Machines.Shared.Maas.Request.Configuration.IMaasRequestRouteConfiguration>().SingleInstance();

            // SingleInstance applies to the whole registration, so every interface listed here
            // resolves to one shared instance: a model written through IWritableResponseProvider
            // is what readers of IStartGameRoutResponse, the jackpot bonus provider or the
            // milestone provider then see.
            builder.RegisterType<WritableResponseProvider<Slot424MaasStartGameModel>>()
                .As<IResponseProvider<Slot424MaasStartGameModel>>()
                .As<IResponseProvider<IStartGameRoutResponse>>()
                .As<IWritableResponseProvider<Slot424MaasStartGameModel>>()
                .As<IResponseProvider<ICommunalJackpotBonusProvider>>()
                .As<Core.ReelNetAPI.IResponseProvider<Shared.Maas.Model.Milestone.IStartMilestoneModelProvider>>()
                .SingleInstance();

            // Same pattern for spin responses: a written spin model is visible to readers of
            // IBaseMaasResponse and of the milestone model provider.
            builder.RegisterType<WritableResponseProvider<Slot424MaasSpinModel>>()
                .As<IResponseProvider<Slot424MaasSpinModel>>()
                .As<IResponseProvider<IBaseMaasResponse>>()
                .As<Core.ReelNetAPI.IResponseProvider<Shared.Maas.Model.Milestone.IMilestoneModelProvider>>()
                .As<IWritableResponseProvider<Slot424MaasSpinModel>>()
                .SingleInstance();
        }
    }
}
