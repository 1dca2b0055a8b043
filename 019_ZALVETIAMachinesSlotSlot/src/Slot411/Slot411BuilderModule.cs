/*
 * Registers the Slot411 game's services with Autofac on top of the Slot377 module. It first loads
 * the base registrations, then adds fast-spin services and Slot411 action providers that are
 * registered as the Slot377 types. It also overrides the base hooks for cash icons and workers.
 * The registrations come after base.Load, and Autofac resolves the last registration made for a
 * service, so the Slot411 types take over wherever the base registers the same service or name.
 */
using Autofac;
using Autofac.Core;
using ZALVETIA.Machines.Core.Sounds;
using ZALVETIA.Machines.Shared.Slot.Components.CashIcons;
using ZALVETIA.Machines.Shared.Slot.Components.MovableIcons;
using ZALVETIA.Machines.Shared.Slot.Components.StickyIcons;
using ZALVETIA.Machines.Shared.Slot.Config.NRE;
using ZALVETIA.Machines.Shared.Slot.FastSpin;
using ZALVETIA.Machines.Shared.Slot.FastSpin.Components;
using ZALVETIA.Machines.Shared.Slot.FastSpin.Module;
using ZALVETIA.Machines.Shared.Slot.FastSpin.Provider;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.Slot.Slot377.ActionProviders;
using ZALVETIA.Machines.Slot.Slot.Slot377.CashIcons;
using ZALVETIA.Machines.Slot.Slot.Slot377.Features;
using ZALVETIA.Machines.Slot.Slot.Slot377.Features.CashIcons;
using ZALVETIA.Machines.Slot.Slot.Slot377.Features.FlyingIcons;
using ZALVETIA.Machines.Slot.Slot.Slot377.Module;
using ZALVETIA.Machines.Slot.Slot.Slot377.Providers.StartGame;
using ZALVETIA.Machines.Slot.Slot.Slot411.ActionProviders;
using ZALVETIA.Machines.Slot.Slot.Slot411.Animation;
using ZALVETIA.Machines.Slot.Slot.Slot411.FastSpin;
using ZALVETIA.Machines.Slot.Slot.Slot411.Workers;
using Slots.Common.FastSpin.Configuration;

namespace ZALVETIA.Machines.Slot.Slot.Slot411
{
    public class Slot411BuilderModule : Slot377MaasBuilderModule
    {
        protected override void Load(ContainerBuilder builder)
        {
            // Module
            base.Load(builder);

            // ActionProviders
            RegisterFastSpin(builder);

            // Registered as the Slot377 start provider type and under the shared name, so code
            // that asks for either one gets the Slot411 subclass, one per lifetime scope.
            builder.RegisterType<Slot411StartRegularSpinActionProvider>()
                .As<Slot377StartRegularSpinActionProvider>()
                .Named<ISlotActionProvider>(ActionProviders.StartRegularSpin)
                .InstancePerLifetimeScope()
                .WithParameter(ResolvedParameter.ForNamed<IReelSoundModel>("RegularSounds"));

            // This registration sets no lifetime, so Autofac's default gives a new instance on
            // each resolve. It is reachable by type, by name and by the WHERE_REGULAR spin-type
            // key.
            builder.RegisterType<Slot411RegularStopActionProvider>()
                .As<Slot377RegularStopActionProvider>()
                .Named<ISlotActionProvider>(ActionProviders.RegularStopActionProvider)
                .Keyed<ISlotActionProvider>(SpinType.WHERE_REGULAR)
                .WithParameter(ResolvedParameter.ForNamed<IReelSoundModel>("RegularSounds"));
        }

        private void RegisterFastSpin(ContainerBuilder builder)
        {
            // The shared fast-spin module is registered before the Slot411 providers below, which
            // are registered as its FastSpinDataProvider and IFastSpinConditionProvider services.
            builder.RegisterModule<FastSpinMaasModule>();
            builder.RegisterType<Slot411FastSpinDataProvider>()
                .As<FastSpinDataProvider>()
                .InstancePerLifetimeScope();

            builder.RegisterType<Slot411FastSpinConfigurationProvider>()
                .As<IFastSpinConfigurationProvider>()
                .InstancePerLifetimeScope();

            // TypedParameter supplies "fastspin_holder" to whichever constructor parameter is of
            // type string.
            builder.RegisterType<Slot411DefaultFastSpinButtonVisibilityComponent>()
                .WithParameter(TypedParameter.From("fastspin_holder"))
                .As<DefaultFastSpinButtonVisibilityComponent>()
                .InstancePerLifetimeScope();
            
            // This single per-scope condition provider, built with the "IsFastSpinEnabled" string,
            // is the one Slot411CashIconsWorker asks whether fast spin is on.
            builder.RegisterType<FastSpinConditionProvider>().WithParameter(TypedParameter.From("IsFastSpinEnabled")).As<ISlotFastSpinConditionProvider>().InstancePerLifetimeScope();
        }
        
        /// <summary>
        /// The base is not called, so the cash-icon registrations come only from this method. They
        /// include Slot411CashIconsRevealController, which the cash-icons worker depends on.
        /// </summary>
        protected override void RegisterCashIcons(ContainerBuilder builder)
        {
            builder.RegisterType<Slot377FlyingCashIconsController>().InstancePerLifetimeScope();
            builder.RegisterType<Slot411CashIconsRevealController>().InstancePerLifetimeScope();
            builder.RegisterType<Slot377CashIconComponent>().InstancePerLifetimeScope();
            builder.RegisterType<Slot377CashIconController>().As<ICashIconsController<CashIconItem>>().InstancePerLifetimeScope();
            builder.RegisterType<Slot377MaasPayTableProvider>().As<ISlot377MaasPayTableProvider>().InstancePerLifetimeScope();
            builder.RegisterType<Slot377SpinReelStateController>().InstancePerLifetimeScope();
            builder.RegisterType<StickyIconController>().As<IStickyIconController>().InstancePerLifetimeScope();
            builder.RegisterType<Slot377CashIconsProcessor>().InstancePerLifetimeScope();
            // The two typed parameters fill the movement controller's string and int constructor
            // arguments by type, with "sticky_holder" and -1.
            builder.RegisterType<ReelsAreaIconMovementController>().WithParameter(TypedParameter.From("sticky_holder")).WithParameter(TypedParameter.From(-1)).As<IIconMovementController>().InstancePerLifetimeScope();
        }

        protected override void RegisterWorkers(ContainerBuilder builder)
        {
            // The Slot411 worker is added after the base workers, so if the base uses the same
            // name, resolving by that name returns this one.
            base.RegisterWorkers(builder);
            builder.RegisterType<Slot411CashIconsWorker>().Named<IWorker>(Workers.CashIconsWorker).InstancePerLifetimeScope();
        }

        public static class Workers
        {
            /// <summary>
            /// nameof makes the value the literal "CashIconsWorker".
            /// </summary>
            public const string CashIconsWorker = nameof(CashIconsWorker);
        }
        
        /// <summary>
        /// Inside this class, ActionProviders refers to this nested class and not to the imported
        /// namespace of the same name. Its strings are the names the action providers are
        /// registered under.
        /// </summary>
        private class ActionProviders
        {
            public const string RegularStopActionProvider = "RegularStopActionProvider";
            public const string StartRegularSpin = "StartRegularSpin";
        }
        
    }
}
