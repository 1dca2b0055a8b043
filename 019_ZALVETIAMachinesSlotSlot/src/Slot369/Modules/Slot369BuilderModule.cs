using System.Collections.Generic;
using System.Linq;
using Autofac;
using ZALVETIA.Machines.Core.BaseGame.GenericStateMachine;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Shared.BootstrapperModules;
using ZALVETIA.Machines.Shared.Managers;
using ZALVETIA.Machines.Shared.Maas.Modules;
using ZALVETIA.Machines.Shared.Maas.Request.DtoConfiguration;
using ZALVETIA.Machines.Shared.Popups.Paytable;
using ZALVETIA.Machines.Shared.Popups.StartSlot;
using ZALVETIA.Machines.Shared.Slot.Anticipation;
using ZALVETIA.Machines.Shared.Slot.Anticipation.Calculator;
using ZALVETIA.Machines.Shared.Slot.Anticipation.Config;
using ZALVETIA.Machines.Shared.Slot;
using ZALVETIA.Machines.Shared.Slot.Components.InfoTooltip;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Shared.Slot.ErrorHandling;
using ZALVETIA.Machines.Shared.Slot.Footer.WinAmount;
using ZALVETIA.Machines.Slot.Common.Infra;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.ReelNetAPI;
using ZALVETIA.Machines.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.Slot.PierreMaas;
using ZALVETIA.Machines.Slot.Slot.Slot369.Anticipation;
using ZALVETIA.Machines.Slot.Slot.Slot369.Api.Configurations;
using ZALVETIA.Machines.Slot.Slot.Slot369.Api.Providers;
using ZALVETIA.Machines.Slot.Slot.Slot369.Config;
using ZALVETIA.Machines.Slot.Slot.Slot369.FreeSpins;
using ZALVETIA.Machines.Slot.Slot.Slot369.FreeSpins.Counter;
using ZALVETIA.Machines.Slot.Slot.Slot369.StateMachine;

namespace ZALVETIA.Machines.Slot.Slot.Slot369.Modules
{
    /// <summary>
    /// The machine's module (405's module swaps its footer, free spins'
    /// and wheel modules): the game state machine's set with the MAAS common module, its API's and jackpots' modules, its
    /// config, routes' requests and converters, its own components, then its footer, free spins and wheel.
    /// </summary>
    public class Slot369BuilderModule : DynamicGameStateMachineBuilderModule
    {
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);
            builder.RegisterModule<MaasCommonSlotBuilderModule>();
            builder.RegisterModule<Slot369MaasModule>();
            builder.RegisterModule<PaytableModule>();
            builder.RegisterModule<Slot369JackpotModule>();
            // Its state machine's scatter (the free spins it won) and end of free spins go on as they are entered: it shows no popup of
            // its own there (the core's resume behaviours, as the other MAAS machines' state machine modules register them).
            builder.RegisterType<ScatterResumeStateMachineBehavior>().As<IStateMachineBehavior>()
                .InstancePerLifetimeScope();
            builder.RegisterType<EndOfFreeSpinsResumeStateMachineBehavior>().As<IStateMachineBehavior>()
                .InstancePerLifetimeScope();
            // (and its free spins' recovery, a start that tells free spins left, goes on to them: the MAAS machines' recovery behaviour)
            builder.RegisterType<PierreMaassFsRecoveryBehavior<SpinResponse>>().As<IStateMachineBehavior>().InstancePerLifetimeScope();
            // (and a start whose free spins are all left, begun by the spin or the wheel before the machine closed, to them)
            builder.RegisterType<Slot369BeginFreeSpinsResumeBehavior>().As<IStateMachineBehavior>().InstancePerLifetimeScope();
            builder.Register(c => c.Resolve<ISlotConfigManager>().LoadCustomConfig<Slot369Config>(c.Resolve<ICurrentSlotIdStorage>().CurrentSlotId))
                .InstancePerLifetimeScope();
            builder.Register(c => c.Resolve<Slot369Config>().wheelConfig).InstancePerLifetimeScope();
            builder.RegisterType<Slot369MaasRequestDtoConfiguration>().As<IMaasRequestDtoConfiguration>().SingleInstance();
            builder.RegisterType<Slot369StartGameRouteProvider>().InstancePerLifetimeScope();
            builder.RegisterType<Slot369SpinRouteProvider>().InstancePerLifetimeScope();
            builder.RegisterType<Slot369MaasProviderRegistrar>().As<IProviderRegistrar>().InstancePerLifetimeScope();
            builder.RegisterType<SlotErrorHandler>().InstancePerLifetimeScope();
            builder.RegisterType<BetManagerProvider>().As<IBetManagerProvider>().InstancePerLifetimeScope();
            builder.RegisterType<SpinStopFooterDecoratorComponent>().AsSelf().As<ISpinStopFooter>().InstancePerLifetimeScope();
            builder.RegisterType<InfoTooltipComponent>().InstancePerLifetimeScope().WithParameter(TypedParameter.From("btn_info"));
            builder.RegisterType<Slot369UpdateStartGameDataComponent>().InstancePerLifetimeScope();
            RegisterComponents(builder);
            RegisterAnticipation(builder);
            RegisterFooter(builder);
            builder.RegisterType<FooterWinAmountController>().As<IFooterWinAmountController>().InstancePerLifetimeScope();
            RegisterFreeSpinsModule(builder);
            RegisterWheelModule(builder);
        }

        /// <summary>The components its builder adds (the background's node and states, the landed icons' animations invented).</summary>
        private static void RegisterComponents(ContainerBuilder builder)
        {
            builder.RegisterModule<StartSlotPopupModule>();
            builder.RegisterType<AlternativeAutoSpinsSoundComponent>().UsingConstructor().InstancePerLifetimeScope();
            builder.Register(c => new CustomBackgroundComponent("background", "regular", "free_spins", "respins")).InstancePerLifetimeScope();
            builder.Register(c => new DefaultIconsDrawOrderComponent()).InstancePerLifetimeScope();
            builder.RegisterType<ConditionalWelcomeSoundComponent>().InstancePerLifetimeScope();
            // The scatters and wilds land with their animation; the landing's delay waits for it.
            builder.Register(c => new BaseLandingAnimationComponent(new[] { 0 }, false, LandingIcons(c).ToArray()))
                .AsSelf().As<ILandingAnimator>().InstancePerLifetimeScope();
            builder.Register(c => new LandedIconComponent(LandingIcons(c), "anim")).InstancePerLifetimeScope();
            builder.Register(c => new CompositeLandingAnimatorComponent(c.Resolve<IEnumerable<ILandingAnimator>>().ToArray())).InstancePerLifetimeScope();
            builder.Register(c => new AfterStopDelayComponent(c.Resolve<IEnumerable<ILandingAnimator>>().ToArray())).InstancePerLifetimeScope();
        }

        private static IEnumerable<int> LandingIcons(IComponentContext c)
        {
            var slotParams = c.Resolve<IGraphicsSlotParams>();
            return slotParams.ScatterIcons.Concat(slotParams.WildIcons).Select(icon => icon.IconIndex).Distinct();
        }

        /// <summary>The scatters anticipated on its one engine (the framework's provider, controller and one chance's calculator).</summary>
        private static void RegisterAnticipation(ContainerBuilder builder)
        {
            builder.RegisterType<AnticipationComponent>().InstancePerLifetimeScope();
            builder.RegisterType<AnticipationProvider>().As<IAnticipationProvider>().InstancePerLifetimeScope();
            builder.RegisterType<AnticipationCalculatorConfig>().InstancePerLifetimeScope();
            builder.RegisterType<OneChanceCalculator>().As<IAnticipatorCalculator>().InstancePerLifetimeScope();
            builder.RegisterType<AnticipationConfig>().As<IAnticipationConfig>().InstancePerLifetimeScope();
            builder.RegisterType<AnticipationController>().As<IAnticipationController>()
                .WithParameter((p, c) => p.ParameterType == typeof(IList<int>), (p, c) => ScatterIcons(c)).InstancePerLifetimeScope();
            builder.RegisterType<Slot369AnticipatorFactory>().As<IReelAnticipatorFactory>()
                .WithParameter((p, c) => p.ParameterType == typeof(IList<int>), (p, c) => ScatterIcons(c)).InstancePerLifetimeScope();
        }

        private static IList<int> ScatterIcons(IComponentContext c) => c.Resolve<IGraphicsSlotParams>().ScatterIcons.Select(icon => icon.IconIndex).ToList();

        protected virtual void RegisterFooter(ContainerBuilder builder)
        {
            builder.RegisterType<FooterComponent>().InstancePerLifetimeScope();
        }

        /// <summary>The free spins' total win in the footer (its slot state its environment's, as it takes it at its start) and their counter.</summary>
        protected virtual void RegisterFreeSpinsModule(ContainerBuilder builder)
        {
            builder.RegisterType<SlotStateProvider>().InstancePerLifetimeScope();
            builder.RegisterType<Slot369FreeSpinsTotalWinAnimationComponent>().InstancePerLifetimeScope();
            builder.RegisterType<Slot369FreeSpinsCounterComponent>().InstancePerLifetimeScope();
        }

        protected virtual void RegisterWheelModule(ContainerBuilder builder)
        {
            builder.RegisterModule<Slot369WheelModule>();
        }
    }
}
