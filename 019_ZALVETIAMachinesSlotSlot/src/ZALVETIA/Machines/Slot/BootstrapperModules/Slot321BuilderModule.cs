/*
 * Sets up the container for one slot on top of the multi-engine base: inherited registrations
 * first, then configuration, shared components and finally the feature modules. Each type and
 * delegate registered directly here lives per lifetime scope. So one main config, loaded through
 * the config manager for the current slot id, feeds every config section, the graphics slot params
 * and the components resolved within that scope.
 */
using Autofac;
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Shared.BootstrapperModules;
using ZALVETIA.Machines.Shared.Popups.ExtraWin.Modules;
using ZALVETIA.Machines.Shared.Popups.Paytable;
using ZALVETIA.Machines.Shared.Popups.StartSlot;
using ZALVETIA.Machines.Shared.Slot.Components;
using ZALVETIA.Machines.Shared.Slot.Components.InfoTooltip;
using ZALVETIA.Machines.Shared.Slot.Coins;
using ZALVETIA.Machines.Shared.Slot.ReelNetAPI.Module;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.Factory;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.Slot.Slot277.StartPopup;
using ZALVETIA.Machines.Slot.Slot.Slot290.Slot;
using ZALVETIA.Machines.Slot.Slot.Slot321;
using ZALVETIA.Machines.Slot.Slot.Slot321.Config;
using ZALVETIA.Machines.Slot.Slot.Slot321.Conditions;
using ZALVETIA.Machines.Slot.Slot.Slot321.Footer;
using ZALVETIA.Machines.Slot.Slot.Slot321.Modules;
using ZALVETIA.Machines.Slot.Slot.Slot321.ReelHighlighter;
using ZALVETIA.Machines.Slot.SlotCommon;
using Slots.Common.Screen;
using ZALVETIA.Machines.Shared.Slot.Anticipation.Config;

namespace ZALVETIA.Machines.Slot.BootstrapperModules
{
	public class Slot321BuilderModule : MultiEngineComponentsBuilderModule
	{
		protected override void Load(ContainerBuilder builder)
		{
			// Called before everything below, so any service also registered in this class
			// replaces the base registration, as Autofac resolves the last registration.
			base.Load(builder);

			RegisterConfiguration(builder);
			RegisterBaseModules(builder);

			// Registered after the base components, so a module that registers an existing service
			// overrides it.
			builder.RegisterModule<CustomExtraWinPortraitModule>();
			builder.RegisterModule<CustomSuperWinModule>();
			builder.RegisterModule<Slot321AnticipationModule>();
			builder.RegisterModule<Slot321StateMachineModule>();
			builder.RegisterModule<Slot321WheelModule>();
			builder.RegisterModule<Slot321FakeReelsModule>();
			builder.RegisterModule<Slot321CommonModule>();
			builder.RegisterModule<Slot321FreeSpinsModule>();
		}

		private void RegisterConfiguration(ContainerBuilder builder)
		{
			// Loaded at most once per lifetime scope. Each section registration below resolves
			// this same instance instead of reloading the config.
			builder.Register(c => c.Resolve<ISlotConfigManager>().LoadCustomConfig<Slot321MainConfig>(c.Resolve<Shared.Slot.ICurrentSlotIdStorage>().CurrentSlotId)).InstancePerLifetimeScope();
			builder.Register(c => c.Resolve<Slot321MainConfig>().SlotConfig).InstancePerLifetimeScope();
			// AsSelf plus the interface lets consumers of either type receive the same section
			// object within a scope.
			builder.Register(c => c.Resolve<Slot321MainConfig>().AnticipationConfig).AsSelf().As<IAnticipationConfig>().InstancePerLifetimeScope();
			builder.Register(c => c.Resolve<Slot321MainConfig>().LandingIconsConfig).AsSelf().As<ILandingIconsConfig>().InstancePerLifetimeScope();
			builder.Register(c => c.Resolve<Slot321MainConfig>().WheelConfig).AsSelf().InstancePerLifetimeScope();
			builder.Register(c => c.Resolve<Slot321MainConfig>().NoWinViewReelsConfig).AsSelf().InstancePerLifetimeScope();

			builder.RegisterType<Slot321ConditionRegistrar>().As<ZALVETIA.Machines.Core.Conditions.IConditionRegistrar>().InstancePerLifetimeScope();
			builder.Register(c =>
			{
				// Based on whether portrait is supported, not on the current orientation. A device
				// reporting true gets PORTRAIT, any other gets LANDSCAPE.
				var orientation =
					c.Resolve<Slots.Common.DeviceInfo.ILantavexDeviceInfo>().IsPortraitOrientationSupported
					? GameOrientation.PORTRAIT
					: GameOrientation.LANDSCAPE;

				// The params are built before the factory call, and the lambda passed to it only
				// returns this prepared instance.
				var slotParams = new Slot321SlotParams(
					c.Resolve<Slot321MainConfig>(),
					c.Resolve<ZALVETIA.Machines.Core.Conditions.IConditionProvider>(),
					orientation);

				return PostConstructionFactory.Create(() => slotParams);
			}
			).As<IGraphicsSlotParams>().InstancePerLifetimeScope();
		}

		private void RegisterBaseModules(ContainerBuilder builder)
		{
			builder.RegisterModule<PaytableModule>();
			builder.RegisterModule<StartSlotPopupModule>();
			builder.RegisterModule<ModifiableProvidersRegistrarModule>();

			builder.RegisterType<InfoTooltipComponent>().InstancePerLifetimeScope();

			// Exposed only as the base component type, so resolving SlotCenteringComponentLayout
			// directly is not possible.
			builder.RegisterType<SlotCenteringComponentLayout>().As<SlotCenteringComponent>().InstancePerLifetimeScope();
			builder.RegisterType<SlotCoinsController>().As<ISlotCoinsController>().InstancePerLifetimeScope();
			builder.RegisterType<Slot321FooterController>().InstancePerLifetimeScope();
			builder.RegisterType<Slot321ReelHighlighterController>().InstancePerLifetimeScope();
			builder.Register(c =>
			{
				var isPortraitOrientation = c.Resolve<Slots.Common.DeviceInfo.ILantavexDeviceInfo>().IsPortraitOrientationSupported;
				// Resolves the concrete footer registered below and passes the portrait flag as a
				// typed bool parameter. Both orientations therefore use the same generic footer
				// type and differ only in that flag.
				return c.Resolve<Slot321FooterComponent<Slot321PortraitFooter>>(TypedParameter.From(isPortraitOrientation));
			}).As<FooterComponent>().InstancePerLifetimeScope();

			builder.RegisterType<Slot321FooterComponent<Slot321PortraitFooter>>().InstancePerLifetimeScope();

			builder.RegisterType<Slot321FooterEventSenderComponent>().As<Shared.Slot.SlotEventSenders.FooterEventSenderComponent>().InstancePerLifetimeScope();

			// Created by hand, so only DeviceScreen comes from the container while the two vectors
			// stay fixed here.
			builder.Register(c => new Slot290ScaleComponent(c.Resolve<Slots.Common.Utils.DeviceScreen>(), new Evtero.Vector2D(-153f, -45f), new Evtero.Vector2D(1.51f, 1.51f))).
				As<ScaleComponent>().InstancePerLifetimeScope();


			builder.RegisterType<RandomSlotSoundsComponent>().InstancePerLifetimeScope();
			// The start popup validator of another slot is reused for this one.
			builder.RegisterType<Slot277StartSlotPopupValidator>().As<IStartSlotPopupValidator>().InstancePerLifetimeScope();
		}
	}
}
