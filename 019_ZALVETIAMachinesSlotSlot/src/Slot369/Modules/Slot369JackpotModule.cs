/*
 * Wires the jackpots of slot 369 into Autofac. MINI, MINOR and MAJOR get MAAS-backed per-line
 * panel items, each with its own per-line element data calculator. MEGA goes through the social
 * jackpot modules instead, and all four names get a popup module. Config objects supply the
 * jackpot-type-to-id mapping from Slot369Config, the panel node names and fixed integration
 * indices. Most registrations are InstancePerLifetimeScope, so each scope builds its own instance
 * on first resolve.
 */
using System.Collections.Generic;
using Autofac;
using ZALVETIA.Machines.Shared.Managers;
using ZALVETIA.Machines.Shared.Popups.Jackpot.Modules;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.Common.Controller;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.Common.Data;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.Common.Data.Item;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.Common.Item.Factory;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.JackpotModule.Config.Data.Type;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.JackpotModule.Config.IntegrationStructure.JackpotId;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.JackpotModule.Config.IntegrationStructure.Common;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.JackpotModule.Item.Data;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.JackpotModule.Module;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.SocialJackpotModule.Config.Structure;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.SocialJackpotModule.Module;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.SocialJackpotModule.SocialJackpotBonus;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents.Decorators;
using ZALVETIA.Machines.Shared.Slot.SlotFeatures;
using ZALVETIA.Machines.Slot.Slot.Slot369.Config;
using ZALVETIA.Machines.Slot.Slot.Slot369.SocialJackpot;

namespace ZALVETIA.Machines.Slot.Slot.Slot369.Modules
{
	public class Slot369JackpotModule : Module
	{
		protected override void Load(ContainerBuilder builder)
		{
			// Each common module is registered before the per-item modules of the same group.
			builder.RegisterModule<JackpotPanelCommonModule>();
			builder.RegisterModule(new JackpotPanelItemModule(NamedJackpot.MINI, JackpotDataSource.MAAS, JackpotItemStructureType.PER_LINE, JackpotUpdateBehavior.DEFAULT));
			builder.RegisterModule(new JackpotPanelItemModule(NamedJackpot.MINOR, JackpotDataSource.MAAS, JackpotItemStructureType.PER_LINE, JackpotUpdateBehavior.DEFAULT));
			builder.RegisterModule(new JackpotPanelItemModule(NamedJackpot.MAJOR, JackpotDataSource.MAAS, JackpotItemStructureType.PER_LINE, JackpotUpdateBehavior.DEFAULT));

			// The three calculator registrations differ only in the jackpot they pass, and all use
			// the constant 75. Because all three are registered as IJackpotElementDataCalculator,
			// resolving IEnumerable of it yields all three. Under Autofac's last-registration-wins
			// default, resolving a single one yields the MAJOR one.
			builder.Register(c => new FeatureMessagePerLineJackpotElementDataCalculator(
					c.Resolve<IStartGameResponseProvider>(),
					c.Resolve<IJackpotTypeToIdMappingConfig>(),
					c.Resolve<IBetManagerProvider>(),
					NamedJackpot.MINI,
					75
				))
				.As<IJackpotElementDataCalculator>()
				.InstancePerLifetimeScope();

			builder.Register(c => new FeatureMessagePerLineJackpotElementDataCalculator(
					c.Resolve<IStartGameResponseProvider>(),
					c.Resolve<IJackpotTypeToIdMappingConfig>(),
					c.Resolve<IBetManagerProvider>(),
					NamedJackpot.MINOR,
					75
				))
				.As<IJackpotElementDataCalculator>()
				.InstancePerLifetimeScope();

			builder.Register(c => new FeatureMessagePerLineJackpotElementDataCalculator(
					c.Resolve<IStartGameResponseProvider>(),
					c.Resolve<IJackpotTypeToIdMappingConfig>(),
					c.Resolve<IBetManagerProvider>(),
					NamedJackpot.MAJOR,
					75
				))
				.As<IJackpotElementDataCalculator>()
				.InstancePerLifetimeScope();

			// MEGA takes its dependency constant and instance id from
			// SlotFeaturesDependencyConstantsProvider. The wheel module uses the same constant to
			// resolve the MEGA named controllers.
			builder.RegisterModule<SocialJackpotPanelCommonModule>();

			builder.RegisterModule(new SocialJackpotPanelItemMaasModule(
				NamedJackpot.MEGA,
				SlotFeaturesDependencyConstantsProvider.JackpotDependencyConstantsProviders[NamedJackpot.MEGA].JackpotDependencyConstant,
				JackpotItemStructureType.PER_LINE,
				SlotFeaturesDependencyConstantsProvider.JackpotDependencyConstantsProviders[NamedJackpot.MEGA].JackpotInstanceId));

			builder.RegisterModule<JackpotPopupCommonModule>();
			// The popup modules take lowercase string names, not NamedJackpot values.
			builder.RegisterModule(new JackpotPopupModule("mini"));
			builder.RegisterModule(new JackpotPopupModule("minor"));
			builder.RegisterModule(new JackpotPopupModule("major"));
			builder.RegisterModule(new JackpotPopupModule("mega"));

			builder.RegisterType<Slot369SocialJackpotMaasServiceBonusProvider>()
				.As<ISocialJackpotBonusProvider>()
				.InstancePerLifetimeScope();

			// The mapping dictionary is read from Slot369Config when this config is first resolved
			// in a scope. The calculators above resolve IJackpotTypeToIdMappingConfig through this
			// registration.
			builder.Register(c => new JackpotTypeToIdMappingConfig()
				{
					TypeToIdMapping = c.Resolve<Slot369Config>().jackpotConfig.TypeToIdMapping
				})
				.As<IJackpotTypeToIdMappingConfig>()
				.InstancePerLifetimeScope();

			// A single panel entry keyed "Default" gives the root node "jackpot" and an element
			// name pattern with a {0} placeholder.
			builder.Register(c => new JackpotPanelNodesCommonStructureConfig()
				{
					Panels = new Dictionary<string, JackpotPanelStructureSubConfig>
					{
						{
							"Default",

							new JackpotPanelStructureSubConfig()
							{
								RootJackpotPanel = "jackpot",

								JackpotElementPattern = "jackpot_{0}"
							}
						}
					}
				})
				.As<IJackpotPanelNodesCommonStructureConfig>()
				.InstancePerLifetimeScope();

			// These fixed integration indices run 0 to 3 from MINI to MEGA. They are separate from
			// the config-driven type-to-id mapping above.
			builder.Register(c => new JackpotTypeToIntegrationMappingConfig()
				{
					TypeToIdMapping = new Dictionary<NamedJackpot, int>()
					{
						{ NamedJackpot.MINI, 0 },
						{ NamedJackpot.MINOR, 1 },
						{ NamedJackpot.MAJOR, 2 },
						{ NamedJackpot.MEGA, 3 }
					}
				})
				.As<IJackpotTypeToIntegrationMappingConfig>()
				.InstancePerLifetimeScope();

			// These node ids name the social jackpot root and the player-name text inside it.
			builder.Register(c => new SocialJackpotIntegrationStructureConfig
				{
					RootNodeId = "social_jackpot",
					PlayerNameTextNodeId = "player_name_txt"
				})
				.As<ISocialJackpotIntegrationStructureConfig>()
				.InstancePerLifetimeScope();
		}
	}
}
