using Autofac;
using Autofac.Core;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Core.Sounds;
using ZALVETIA.Machines.Shared.Slot.Components.InfoTooltip;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.SocialJackpotModule.Module;
using ZALVETIA.Machines.Shared.Slot.CheatArea.AreaHolder;
using ZALVETIA.Machines.Shared.Slot.SlotCommon;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.Slot.Slot311.FakeReels.Component;
using ZALVETIA.Machines.Slot.Slot.Slot367.Landing;
using ZALVETIA.Machines.Slot.Slot.Slot377.ActionProviders;
using ZALVETIA.Machines.Slot.Slot.Slot377.CashIcons;
using ZALVETIA.Machines.Slot.Slot.Slot377.Components;
using ZALVETIA.Machines.Slot.Slot.Slot377.FakeReels;
using ZALVETIA.Machines.Slot.Slot.Slot377.Footer;
using ZALVETIA.Machines.Slot.Slot.Slot377.Icons;
using ZALVETIA.Machines.Slot.Slot.Slot377.Model;
using ZALVETIA.Machines.Slot.Slot.Slot377.Providers.Spin;
using ZALVETIA.Machines.Slot.Slot.Slot417.Module;

namespace ZALVETIA.Machines.Slot.Slot.Slot377.Module
{
    /// <summary>
    /// Slot377's game module: machine 417 is built on this machine's parts
    /// (its win lines' no-win action is 377's) and its module gives what 377's builder takes beyond the shared set (the
    /// multi-engine MAAS game, its routes, fake reels and mystery icons, cash icons, free spins' indicator, landed
    /// icons), so the module is 417's, with this machine's components, its social jackpot's panel, its regular spin's start
    /// and stop and the cash icons' and workers' steps that 411's module overrides. No file holds this machine's own
    /// config, params, routes or workers: it takes 417's, which read 417's config sections.
    /// </summary>
    public class Slot377MaasBuilderModule : Slot417MaasBuilderModule
    {
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);

            RegisterComponents(builder);
            RegisterActionProviders(builder);
            // 417's spin answers in 377's model, as 411's cash icons' worker reads them.
            builder.RegisterType<Slot377MaasSpinResponseProvider>().As<IResponseProvider<Slot377MaasSpinModel>>().InstancePerLifetimeScope();
            // The social jackpots' panel; no config of the machine gives its jackpot's id, so it holds no item.
            builder.RegisterModule<SocialJackpotPanelCommonModule>();
            RegisterCashIcons(builder);
            RegisterWorkers(builder);
        }

        /// <summary>The cash icons' component, on 417's cash icons' controller and config.</summary>
        protected virtual void RegisterCashIcons(ContainerBuilder builder)
        {
            builder.RegisterType<Slot377CashIconComponent>().InstancePerLifetimeScope();
        }

        /// <summary>The machine's workers: 417's (its module registers them); a machine built on this one adds its own.</summary>
        protected virtual void RegisterWorkers(ContainerBuilder builder)
        {
        }

        /// <summary>
        /// The regular spin's start and stop: this machine's providers, under the names (and types) that 411's module gives
        /// its own in their place, and the start and stop workers (417's names, which its transitions and chains take) on
        /// them, so that a machine built on this one plays its own.
        /// </summary>
        private void RegisterActionProviders(ContainerBuilder builder)
        {
            builder.RegisterType<Slot377StartRegularSpinActionProvider>().AsSelf().Named<ISlotActionProvider>("StartRegularSpin")
                .WithParameter(ResolvedParameter.ForNamed<IReelSoundModel>("RegularSounds")).InstancePerLifetimeScope();
            builder.RegisterType<Slot377RegularStopActionProvider>().AsSelf().Named<ISlotActionProvider>("RegularStopActionProvider")
                .WithParameter(ResolvedParameter.ForNamed<IReelSoundModel>("RegularSounds"));
            builder.RegisterType<SlotActionWorker>().WithParameter(ResolvedParameter.ForNamed<ISlotActionProvider>("StartRegularSpin"))
                .Named<IWorker>("SlotStartWorker").InstancePerLifetimeScope();
            builder.RegisterType<SlotActionWorker>().WithParameter(ResolvedParameter.ForNamed<ISlotActionProvider>("RegularStopActionProvider"))
                .Named<IWorker>("SlotStopWorker").InstancePerLifetimeScope();
        }

        /// <summary>The builder's components that 417's module does not give.</summary>
        private void RegisterComponents(ContainerBuilder builder)
        {
            builder.RegisterType<Slot377MysteryIconUpdateBeforeSpinComponent>().InstancePerLifetimeScope();
            builder.RegisterType<Slot377FreeSpinsRecoveryFakeReelsUpdateComponent>().InstancePerLifetimeScope();
            builder.RegisterType<Slot311FakeReelsInitGameUpdateComponent>().InstancePerLifetimeScope();
            builder.RegisterType<Slot377EnumeratorComponent>().AsSelf().As<IconEnumeratorComponent>().InstancePerLifetimeScope();
            builder.Register(c => new Slot377CustomBackgroundComponent()).InstancePerLifetimeScope();
            builder.RegisterType<Slot377TotalWinAnimationComponent>().InstancePerLifetimeScope();
            builder.RegisterType<Slot367CompositeLandingAnimatorComponentWithoutDelay>().InstancePerLifetimeScope();
            builder.Register(c => new InfoTooltipComponent(c.Resolve<ITouchAreaProvider>(), "btn_info")).InstancePerLifetimeScope();
            builder.Register(c => new AutoSpinsFreeSpinsSoundComponent(c.Resolve<SlotStateListenerComponent>(), "reels_spin_2", "reels_spin_1", "reels_spin_3"))
                .InstancePerLifetimeScope();
            builder.RegisterType<MultiEngineIconsDrawOrderComponent>().UsingConstructor().InstancePerLifetimeScope();
        }
    }
}
