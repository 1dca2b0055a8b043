/*
 * Registers the re-spin feature's services in an Autofac container, nearly all as one shared
 * instance per lifetime scope. Decorators built in lambdas wrap concrete processors, so consumers
 * of an interface get the decorated version while the concrete type stays resolvable for the
 * decorator itself. Named registrations keyed by the Holders and Sounds constants link each scene
 * holder and sound player to the exact consumer that needs it. Registration order only matters for
 * collections, because lambdas and named parameters are resolved lazily at resolve time.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot290.Modules
{
    using Autofac;
    using Autofac.Core;
    using ZALVETIA.Machines.Shared.ExternalBonusGame;
    using ZALVETIA.Machines.Slot.Slot.Slot280.Frame;
    using ZALVETIA.Machines.Slot.Slot.Slot290.ReSpins;
    using ZALVETIA.Machines.Slot.Slot.Slot290.ReSpins.Feature;
    using ZALVETIA.Machines.Slot.Slot.Slot290.ReSpins.Feature.Anticipation;
    using ZALVETIA.Machines.Slot.Slot.Slot290.ReSpins.Feature.CashJackpotStickyIcon;
    using ZALVETIA.Machines.Slot.Slot.Slot290.ReSpins.Feature.CashStickyIcons;
    using ZALVETIA.Machines.Slot.Slot.Slot290.ReSpins.Feature.CashStickyIcons.Icon;
    using ZALVETIA.Machines.Slot.Slot.Slot290.ReSpins.Feature.Components;
    using ZALVETIA.Machines.Slot.Slot.Slot290.ReSpins.Feature.Controllers;
    using ZALVETIA.Machines.Slot.Slot.Slot290.ReSpins.Feature.ExpandSlot;
    using ZALVETIA.Machines.Slot.Slot.Slot290.ReSpins.Feature.JackpotStickyIcons;
    using ZALVETIA.Machines.Slot.Slot.Slot290.ReSpins.Feature.JackpotStickyIcons.Popups;
    using ZALVETIA.Machines.Slot.Slot.Slot290.ReSpins.Feature.TriggerIcon;
    using ZALVETIA.Machines.Slot.Slot.Slot290.ReSpins.Feature.Upgrade;
    using ZALVETIA.Machines.Slot.Slot.Slot290.ReSpins.StickyIcons;
    using ZALVETIA.Machines.Slot.Slot.Slot290.Utils.Node;
    using ZALVETIA.Machines.Slot.Slot.Slot290.Utils.Sound;

    public class Slot290ReSpinFeatureModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<Slot290JackpotBonusListenerComponent>().InstancePerLifetimeScope();
            builder.RegisterType<Slot290JackpotIconProcessor>().InstancePerLifetimeScope();
            // The decorator pulls the concrete jackpot processor registered just above and the
            // merge processor; because both are per-scope, the merge processor instance is the
            // same one shared with the cash-icon decorator below. Only the interface is exposed,
            // so nothing else receives the undecorated processor through it.
            builder.Register(c => new Slot290JackpotCashIconProcessorDecorator(
                c.Resolve<Slot290CashJackpotIconMergeProcessor>(),
                c.Resolve<Slot290JackpotIconProcessor>()))
                .As<ISlot290JackpotIconProcessor>().InstancePerLifetimeScope();
            // The named sound player must exist under this key (see the registrations at the end);
            // if the name is not registered, resolving this processor throws.
            builder.RegisterType<Slot290CashIconsProcessor>().InstancePerLifetimeScope().WithParameter(ResolvedParameter.ForNamed<ISlot290SoundPlayer>(Sounds.CashIconsAppears));
            builder.Register(c => new Slot290CashJackpotIconProcessorDecorator(
                c.Resolve<Slot290CashJackpotIconMergeProcessor>(),
                c.Resolve<Slot290CashIconsProcessor>()))
                .As<ISlot290CashIconsProcessor>().InstancePerLifetimeScope();
            // Registered after the lambdas that use it, which works because those lambdas run only
            // when their service is first resolved in a scope.
            builder.RegisterType<Slot290CashJackpotIconMergeProcessor>().InstancePerLifetimeScope();
            builder.RegisterType<Slot290CashIconTrigger>().InstancePerLifetimeScope();
            builder.RegisterType<Slot290CashIconsDataProvider>().InstancePerLifetimeScope();
            builder.RegisterType<Slot290CashIconsWinEffectProcessor>().InstancePerLifetimeScope().WithParameter(ResolvedParameter.ForNamed<ISlot290SoundPlayer>(Sounds.CashIconsWin));

            // The generic holder closed over the cash icon UI control receives the scene holder
            // named CashIcons, which is the one built with the cash icons node name.
            builder.RegisterType<Slot290IconHolder<Slot290CashIconUiControl>>()
                .InstancePerLifetimeScope()
                .WithParameter(ResolvedParameter.ForNamed<Slot290PositionedItemSceneHolder>(Holders.CashIcons));

            // ExternallyOwned with the default per-dependency lifetime means every resolve creates
            // a new popup controller and the container never disposes it, so its owner must.
            builder.RegisterType<Slot290JackpotPopupController>().ExternallyOwned();
            builder.RegisterType<Slot290JackpotIconsHolder>().InstancePerLifetimeScope();
            builder.RegisterType<Slot290JackpotOnGameFieldProvider>().InstancePerLifetimeScope();
            builder.RegisterType<Slot290JackpotIconsWinEffectProcessor>().InstancePerLifetimeScope().WithParameter(ResolvedParameter.ForNamed<ISlot290SoundPlayer>(Sounds.CashIconsWin));
            builder.RegisterType<Slot290JackpotGameFieldFeatureComparer>().InstancePerLifetimeScope();
            builder.RegisterType<Slot290ReSpinsSlotHolder>().InstancePerLifetimeScope();

            builder.RegisterType<Slot290IconFeatureProcessor>().InstancePerLifetimeScope();
            // Exposed only through the collector interface; the concrete type cannot be resolved
            // directly.
            builder.RegisterType<Slot290ReSpinFeatureCollector>().As<ISlot290IconFeatureCollector>().InstancePerLifetimeScope();


            builder.RegisterType<Slot290UpdateCurrentReelSetController>().InstancePerLifetimeScope();


            builder.RegisterType<Slot290FeatureIconLandingProcessor>().InstancePerLifetimeScope().WithParameter(ResolvedParameter.ForNamed<ISlot290SoundPlayer>(Sounds.FeatureLands));
            // Takes the scene holder named ReSpinsFeature rather than the cash icons one; swapping
            // the name would place feature icons under the wrong node.
            builder.RegisterType<Slot290FeatureIconHolder>().InstancePerLifetimeScope().WithParameter(ResolvedParameter.ForNamed<Slot290PositionedItemSceneHolder>(Holders.ReSpinsFeature));

            // Two registrations of the same type differ only by the string passed to the
            // constructor and by name; since Named replaces the default self service, resolving
            // this type without a name fails.
            builder.RegisterType<Slot290PositionedItemSceneHolder>().InstancePerLifetimeScope().WithParameter(TypedParameter.From("rs_feature_trigger_holder")).Named<Slot290PositionedItemSceneHolder>(Holders.ReSpinsFeature);
            builder.RegisterType<Slot290PositionedItemSceneHolder>().InstancePerLifetimeScope().WithParameter(TypedParameter.From("rs_cash_icons_holder")).Named<Slot290PositionedItemSceneHolder>(Holders.CashIcons);

            // Each controller gets its identifying string and is exposed only as
            // ISlot290FeatureController, so resolving a collection of that interface yields all
            // four in this registration order.
            builder.RegisterType<Slot290CashIconsFeatureController>().InstancePerLifetimeScope().WithParameter(TypedParameter.From("Payouts")).As<ISlot290FeatureController>();
            builder.RegisterType<Slot290ExpandSlotFeatureController>().InstancePerLifetimeScope().WithParameter(TypedParameter.From("ExpandSlot")).As<ISlot290FeatureController>();
            // This controller also takes an externally launched bonus controller that must be
            // registered under the name FooterBlock.
            builder.RegisterType<Slot290JackpotBonusFeatureController>().InstancePerLifetimeScope().WithParameter(ResolvedParameter.ForNamed<IExternalBonusGameMachineLaunchController>("FooterBlock")).WithParameter(TypedParameter.From("JackpotWheelBonus")).As<ISlot290FeatureController>();
            // Requires a positioned item controller registered under the name ReSpinTrigger.
            builder.RegisterType<Slot290UpgradeIconsFeatureController>().InstancePerLifetimeScope().WithParameter(ResolvedParameter.ForNamed<Slot280PositionedItemController>("ReSpinTrigger")).WithParameter(TypedParameter.From("UpgradeIcons")).As<ISlot290FeatureController>();

            builder.RegisterType<Slot290FeatureIconStickyProcessor>().InstancePerLifetimeScope();
            // The chain runs outermost to innermost: cash-trigger decorator, then cash-sticky
            // decorator, then the sticky processor; the middle decorator is registered under its
            // own concrete type so the next lambda can resolve it.
            builder.Register(c => new Slot290CashStickyIconFeatureIconProcessorDecorator(c.Resolve<Slot290IconHolder<Slot290CashIconUiControl>>(), c.Resolve<Slot290FeatureIconStickyProcessor>())).InstancePerLifetimeScope();
            builder.Register(c => new Slot290CashIconTriggerFeatureIconProcessorDecorator(c.Resolve<Slot290CashIconTrigger>(), c.Resolve<Slot290CashStickyIconFeatureIconProcessorDecorator>())).As<ISlot290FeatureIconProcessor>().InstancePerLifetimeScope();

            // Each sound is a pair: a node scene provider built from a node name and a player
            // bound to that provider, both keyed by the same string; names are scoped per service
            // type, so sharing the key causes no clash.
            builder.RegisterType<Slot290NodeSceneProvider>().InstancePerLifetimeScope().WithParameter(TypedParameter.From("rs_special_icons_lands")).Named<ISlot290NodeSceneProvider>(Sounds.FeatureLands);
            builder.RegisterType<Slot290SoundPlayer>().InstancePerLifetimeScope().WithParameter(ResolvedParameter.ForNamed<ISlot290NodeSceneProvider>(Sounds.FeatureLands)).Named<ISlot290SoundPlayer>(Sounds.FeatureLands);
            builder.RegisterType<Slot290NodeSceneProvider>().InstancePerLifetimeScope().WithParameter(TypedParameter.From("rs_scatter_prize_appears")).Named<ISlot290NodeSceneProvider>(Sounds.CashIconsAppears);
            builder.RegisterType<Slot290SoundPlayer>().InstancePerLifetimeScope().WithParameter(ResolvedParameter.ForNamed<ISlot290NodeSceneProvider>(Sounds.CashIconsAppears)).Named<ISlot290SoundPlayer>(Sounds.CashIconsAppears);

            builder.RegisterType<Slot290NodeSceneProvider>().InstancePerLifetimeScope().WithParameter(TypedParameter.From("rs_prize_win")).Named<ISlot290NodeSceneProvider>(Sounds.CashIconsWin);
            builder.RegisterType<Slot290SoundPlayer>().InstancePerLifetimeScope().WithParameter(ResolvedParameter.ForNamed<ISlot290NodeSceneProvider>(Sounds.CashIconsWin)).Named<ISlot290SoundPlayer>(Sounds.CashIconsWin);
        }

        /// <summary>
        /// Keys shared between the named registrations and the parameters that look them up.
        /// </summary>
        private static class Holders
        {
            public const string ReSpinsFeature = nameof(ReSpinsFeature);
            public const string CashIcons = nameof(CashIcons);
        }

        private static class Sounds
        {
            public const string FeatureLands = nameof(FeatureLands);
            /// <summary>
            /// The literal equals the constant's own name, the same value nameof would give.
            /// </summary>
            public const string CashIconsAppears = "CashIconsAppears";
            public const string CashIconsWin = "CashIconsWin";
        }
    }
}
