using System;
using System.Linq;
using Autofac;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine;
using ZALVETIA.Machines.Core.BaseGame.GenericStateMachine;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Maas.Common;
using ZALVETIA.Machines.Shared.Maas.Providers;
using ZALVETIA.Machines.Shared.Maas.Request;
using ZALVETIA.Machines.Shared.Maas.Request.Builder;
using ZALVETIA.Machines.Shared.Maas.Request.Configuration;
using ZALVETIA.Machines.Shared.Maas.Response.Processing;
using ZALVETIA.Machines.Shared.Maas.Services;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents.Decorators;
using ZALVETIA.Machines.Shared.Slot.SlotCommon.GameStateMachine;

namespace ZALVETIA.Machines.Shared.Maas.Modules
{
    /// <summary>
    /// What every MAAS machine's module takes in: the routes' request and body builders' factories,
    /// the requests' guids, the field's and combinations' converters, the routes' handling of an answer got
    /// outside their requests (IRawResponseProcessor, the machine's route configuration), the machine's bets
    /// by their tokens (the session's request conveyor is the host's to register); the game state machine made
    /// of the behaviors that the machine's modules register beside the core one, its states and transitions
    /// kept in the holders that the workers' controllers attach to, its spins asked by MaasSpinRequestor (a
    /// machine's module registers its own requestor after this one where it decorates it), joined to the slot game by
    /// GenericGameStateMachineComponent (the builders add it with ConfigureMaasComponents); its start asked by
    /// MaasStartGameRequestor on the start route, the answer kept by the start game response provider.
    /// </summary>
    public class MaasCommonSlotBuilderModule : Module
    {
        /// <summary>The win types of the extra wins (the big win's popups): big, mega, super, epic and ultimate.</summary>
        private static readonly string[] ExtraWinTypes = { "BIGWIN", "BIGWIN_AND_DUST", "MEGA_WIN", "SUPER_WIN", "EPIC_WIN", "ULTIMATE_WIN" };

        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);
            builder.RegisterType<RequestGuidManager>().As<IRequestGuidManager>().InstancePerLifetimeScope();
            builder.RegisterType<MaasRequestBuilderFactory>().InstancePerLifetimeScope();
            builder.RegisterType<MaasRequestDtoBuilderFactory>().InstancePerLifetimeScope();
            builder.RegisterType<ViewReelsProvider>().InstancePerLifetimeScope();
            builder.RegisterType<WinLinesBuilder>().As<IWinLinesBuilder>().InstancePerDependency();
            builder.RegisterType<WinLinesProvider>().InstancePerLifetimeScope();
            builder.RegisterType<ZALVETIA.Machines.Slot.Actions.Lines.WinLineActionFactory>().InstancePerLifetimeScope();
            builder.RegisterType<MaasBetService>().As<IMaasBetService>().InstancePerLifetimeScope();
            builder.RegisterType<ResponseHolder<SpinResponse>>().InstancePerLifetimeScope();
            builder.RegisterType<ResponseHolderProvider<SpinResponse>>().As<IResponseProvider<SpinResponse>>().InstancePerLifetimeScope();
            // The common start's converter, which the machines' provider registrars hand on beside their own.
            builder.RegisterType<ZALVETIA.Machines.Slot.ReelNetAPI.Providers.StartGameResponseProvider>().InstancePerLifetimeScope();
            // The routes' social and personal jackpots, which the machines' route providers read from the answers.
            builder.RegisterType<Shared.Slot.Components.Jackpot.Modular.SocialJackpotModule.SocialJackpotBonus.SocialJackpotBonusProvider>().InstancePerLifetimeScope();
            builder.RegisterType<Shared.Slot.Components.Jackpot.Modular.PersonalJackpotModule.Providers.PersonalJackpotPrizePoolProvider>().InstancePerLifetimeScope();
            builder.RegisterType<Shared.Slot.Components.Jackpot.Modular.PersonalJackpotModule.Providers.PersonalJackpotConfigsProvider>().InstancePerLifetimeScope();
            builder.RegisterType<Shared.Slot.Components.Jackpot.Modular.PersonalJackpotModule.Providers.PersonalJackpotProvider>().InstancePerLifetimeScope();
            builder.RegisterType<Shared.Slot.Components.Jackpot.Modular.Common.Provider.JackpotFeatureProvider>().InstancePerLifetimeScope();
            builder.RegisterType<Shared.Popups.ExtraWin.Controllers.ExtraWinController>().As<Shared.Popups.ExtraWin.Controllers.IExtraWinController>().InstancePerLifetimeScope();
            // The spin's extra win presented by its win type, by the names the machines' modules resolve its worker by (a
            // machine's module may register its own "ExtraWin").
            builder.Register(c =>
                {
                    var responses = c.Resolve<IResponseProvider<SpinResponse>>();
                    return new FuncWorker<Shared.Popups.ExtraWin.Controllers.IExtraWinController>(
                        c.Resolve<Shared.Popups.ExtraWin.Controllers.IExtraWinController>(), (controller, token) =>
                            controller.ProcessExtraWinAsync(Evtero.Ext.EnumExtensions.ParseValuedEnum(responses.Current.WinType, ExtraWinType.None), token));
                })
                .Named<IWorker>("Popup_ExtraWin_ProcessWin").Named<IWorker>("ExtraWin")
                .InstancePerLifetimeScope();
            // The machine's conditions, by key, as its registrars give them when the provider is first asked for (before
            // it is handed on: a part made in the same resolve, such as a state machine's behaviour, asks for them).
            builder.RegisterType<Shared.Slot.Common.ConditionProvider>().As<Core.Conditions.IConditionProvider>().InstancePerLifetimeScope()
                .OnActivating(e =>
                {
                    // A spin of a big win or above (by its win type), as the machines' behaviours and workers ask for it;
                    // a machine's registrar may give its own.
                    var responses = e.Context.Resolve<IResponseProvider<SpinResponse>>();
                    ((Core.Conditions.IConditionProvider)e.Instance).RegisterCondition(Core.Conditions.ConditionConstants.IsExtraWin,
                        new Core.Conditions.FuncCondition(() => ExtraWinTypes.Contains(responses.Current?.WinType)));
                    foreach (var registrar in e.Context.Resolve<System.Collections.Generic.IEnumerable<Core.Conditions.IConditionRegistrar>>())
                    {
                        registrar.RegisterConditions(e.Instance);
                    }
                });
            builder.RegisterType<StateMachineStateHolder>().As<IStateMachineStateHolder>().InstancePerLifetimeScope();
            builder.RegisterType<StateMachineTransitionHolder>().As<IStateMachineTransitionHolder>().InstancePerLifetimeScope();
            builder.RegisterType<CoreGameStateMachineBehavior<SpinResponse>>().As<IStateMachineBehavior>().InstancePerLifetimeScope();
            builder.RegisterType<MaasSpinRequestor>().AsSelf().As<ISpinRequestor<SpinResponse>>().InstancePerLifetimeScope();
            builder.RegisterType<DefaultStartGameResponseProvider>().AsSelf().As<IStartGameResponseProvider>().InstancePerLifetimeScope();
            builder.RegisterType<MaasStartGameRequestor>().InstancePerLifetimeScope();
            builder.RegisterType<GenericGameStateMachine<SpinResponse>>().AsSelf().As<IGameStateMachine<SpinResponse>>()
                .As<IGameStateMachine>().InstancePerLifetimeScope();
            builder.RegisterType<GenericGameStateMachineComponent>().InstancePerLifetimeScope();
            builder.RegisterType<Shared.Slot.SlotCommon.GameStateMachine.State.StateMachineStateComponent>().InstancePerLifetimeScope();
            builder.RegisterType<Shared.Slot.SlotCommon.GameStateMachine.Transitions.TransitionComponent>().InstancePerLifetimeScope();
            builder.RegisterType<Shared.Slot.SlotCommon.SlotStateListenerComponent>().InstancePerLifetimeScope();
            // The routes' configuration at its first use: a machine's service that hands it its answers is made for it.
            builder.Register(c => new RouteResponseProcessor(c.Resolve<Lazy<IMaasRequestRouteConfiguration>>())).As<IRawResponseProcessor>()
                .InstancePerLifetimeScope();
        }

        /// <summary>The routes' configuration as the processor of a raw answer, asked for when the first answer comes.</summary>
        private sealed class RouteResponseProcessor : IRawResponseProcessor
        {
            private readonly Lazy<IMaasRequestRouteConfiguration> _routes;

            public RouteResponseProcessor(Lazy<IMaasRequestRouteConfiguration> routes) => _routes = routes;

            public void ProcessResponse(string route, object response) => ((IRawResponseProcessor)_routes.Value).ProcessResponse(route, response);
        }
    }
}
