/*
 * Registers the slot 369 wheel parts: the result processor, the controller facade, the component
 * and, through an overridable hook, the game processor. It also adds six sector handlers under
 * ISlot369WheelSectorHandler: one social handler for MEGA, three feature handlers and three
 * jackpot handlers. Each of the six is its own registration, so resolving IEnumerable of the
 * interface returns six instances per lifetime scope. Registrations without As are exposed only as
 * their own type.
 */
using Autofac;
using Autofac.Core;
using ZALVETIA.Machines.Shared.Slot.SlotFeatures;
using ZALVETIA.Machines.Slot.Slot.Slot369.Config;
using ZALVETIA.Machines.Slot.Slot.Slot369.Wheel;
using ZALVETIA.Machines.Slot.Slot.Slot369.Wheel.SectorHandlers;
using ZALVETIA.Machines.Slot.Slot.Slot369.Wheel.Wheel;

namespace ZALVETIA.Machines.Slot.Slot.Slot369.Modules
{
	public class Slot369WheelModule : Module
	{
		protected override void Load(ContainerBuilder builder)
		{
			builder.RegisterType<Slot369WheelGameResultProcessor>()
				.InstancePerLifetimeScope();

			builder.RegisterType<Slot369WheelControllerFacade>()
				.InstancePerLifetimeScope();


			builder.RegisterType<Slot369WheelComponent>()
				.InstancePerLifetimeScope();
			// A subclass can override this hook to replace the game processor registration. If the
			// override registers nothing, Slot369WheelGameProcessor is not available.
			RegisterWheelGameProcessor(builder);


			// The social jackpot controller and anticipation controller are resolved by name,
			// using the MEGA dependency constant. The jackpot module hands the same constant to
			// SocialJackpotPanelItemMaasModule, so both modules meet on those named services.
			builder.RegisterType<Slot369WheelSectorSocialJackpotHandler>()
				.WithParameter(ResolvedParameter.ForNamed<Machines.Shared.Slot.Components.Jackpot.Modular.SocialJackpotModule.Controller.ISocialJackpotItemController>(
						SlotFeaturesDependencyConstantsProvider.JackpotDependencyConstantsProviders[Machines.Shared.Slot.Components.Jackpot.NamedJackpot.MEGA].JackpotDependencyConstant))
				.WithParameter(ResolvedParameter.ForNamed<Machines.Shared.Slot.Components.Jackpot.Modular.SocialJackpotModule.Animation.Anticipation.ISocialJackpotItemAnticipationController>(
						SlotFeaturesDependencyConstantsProvider.JackpotDependencyConstantsProviders[Machines.Shared.Slot.Components.Jackpot.NamedJackpot.MEGA].JackpotDependencyConstant))
				.InstancePerLifetimeScope()
				.As<ISlot369WheelSectorHandler>();

			// TypedParameter fills the handler's string constructor parameter with the sector
			// type. The same class is therefore registered three times, once per feature sector,
			// and each registration gets its own instance per scope.
			builder.RegisterType<Slot369WheelSectorFeatureHandler>()
				.WithParameter(new TypedParameter(typeof(string), Slot369WheelSectorType.BARN_BONUS_FEATURE))
				.InstancePerLifetimeScope()
				.As<ISlot369WheelSectorHandler>();
			builder.RegisterType<Slot369WheelSectorFeatureHandler>()
				.WithParameter(new TypedParameter(typeof(string), Slot369WheelSectorType.HEFTY_HEN_FEATURE))
				.InstancePerLifetimeScope()
				.As<ISlot369WheelSectorHandler>();
			builder.RegisterType<Slot369WheelSectorFeatureHandler>()
				.WithParameter(new TypedParameter(typeof(string), Slot369WheelSectorType.WIND_MEAL_FEATURE))
				.InstancePerLifetimeScope()
				.As<ISlot369WheelSectorHandler>();

			// Jackpot sectors exist only for MINI, MINOR and MAJOR; the MEGA sector goes to the
			// social handler above.
			builder.RegisterType<Slot369WheelSectorJackpotHandler>()
				.WithParameter(new TypedParameter(typeof(string), Slot369WheelSectorType.MINI_JACKPOT))
				.InstancePerLifetimeScope()
				.As<ISlot369WheelSectorHandler>();
			builder.RegisterType<Slot369WheelSectorJackpotHandler>()
				.WithParameter(new TypedParameter(typeof(string), Slot369WheelSectorType.MINOR_JACKPOT))
				.InstancePerLifetimeScope()
				.As<ISlot369WheelSectorHandler>();
			builder.RegisterType<Slot369WheelSectorJackpotHandler>()
				.WithParameter(new TypedParameter(typeof(string), Slot369WheelSectorType.MAJOR_JACKPOT))
				.InstancePerLifetimeScope()
				.As<ISlot369WheelSectorHandler>();
		}

		/// <summary>
		/// The game processor also receives the MEGA anticipation controller by name, the same
		/// named service the social sector handler gets.
		/// </summary>
		protected virtual void RegisterWheelGameProcessor(ContainerBuilder builder)
		{
			builder.RegisterType<Slot369WheelGameProcessor>()
				.WithParameter(ResolvedParameter.ForNamed<Machines.Shared.Slot.Components.Jackpot.Modular.SocialJackpotModule.Animation.Anticipation.ISocialJackpotItemAnticipationController>(
					SlotFeaturesDependencyConstantsProvider.JackpotDependencyConstantsProviders[Machines.Shared.Slot.Components.Jackpot.NamedJackpot.MEGA].JackpotDependencyConstant))
				.InstancePerLifetimeScope();
		}
	}
}
