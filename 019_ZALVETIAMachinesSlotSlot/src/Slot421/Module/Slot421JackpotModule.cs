/*
 * Configures the Autofac container for Slot421's jackpot feature: it loads the shared jackpot
 * panel, popup and social-jackpot modules, then adds this slot's own settings on top of them. It
 * registers popup modules keyed by tier name strings, panel items for the Mini to Grand tiers,
 * node-name and id mapping configs, the popup controller, one element-data calculator per tier and
 * a social max-bet provider. Nearly every registration is scoped per lifetime scope, so components
 * resolved in one scope share one instance of each service.
 */
using System.Collections.Generic;
using Autofac;
using Autofac.Core;
using ZALVETIA.Machines.Shared.Popups;
using ZALVETIA.Machines.Shared.Popups.Jackpot.Mapping;
using ZALVETIA.Machines.Shared.Popups.Jackpot.Modules;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.Common.Controller;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.Common.Data;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.Common.Data.Item;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.Common.Item.Factory;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.Common.Provider;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.JackpotModule.Config.Data.Type;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.JackpotModule.Config.IntegrationStructure.Common;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.JackpotModule.Config.IntegrationStructure.JackpotId;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.JackpotModule.Module;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.PersonalJackpotModule.Providers;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.SocialJackpotModule.Config.Structure;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.SocialJackpotModule.Module;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.SocialJackpotModule.Logic;
using ZALVETIA.Machines.Shared.Slot.SlotFeatures;
using ZALVETIA.Machines.Slot.Slot.Slot421.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot421.Jackpots;
using ZALVETIA.Machines.Slot.Slot.Slot421.WheelBonus.Popup;

namespace ZALVETIA.Machines.Slot.Slot.Slot421.Module
{
    /// <summary>
    /// Autofac module; its only member is the Load override below.
    /// </summary>
    public class Slot421JackpotModule : Autofac.Module
    {
        /// <summary>
        /// Autofac calls this while the container is built, so the registrations below follow the
        /// order written. Where two registrations expose the same service, Autofac uses the later
        /// one as the default for a single resolve.
        /// </summary>
        protected override void Load(ContainerBuilder builder)
        {
            // Registered only as its concrete type, so consumers must ask for
            // PersonalJackpotConfigsProvider itself, not an interface.
            builder
                .RegisterType<PersonalJackpotConfigsProvider>()
                .InstancePerLifetimeScope();

            builder
                .RegisterType<JackpotFeatureProvider>()
                .InstancePerLifetimeScope();

            // Shared panel, popup and social-panel modules come first. If one of them registers a
            // service that this method also registers, the registration here, being later, becomes
            // the default.
            builder
                .RegisterModule<JackpotPanelCommonModule>();
            
            builder
                .RegisterModule<JackpotPopupCommonModule>();
            
            builder
                .RegisterModule<SocialJackpotPanelCommonModule>();

            // The social item gets both its dependency constant and instance id from the same
            // Social entry that the max-bet provider at the end uses as its name key. That shared
            // lookup keeps the two wired to the same named social-jackpot services.
            builder
                .RegisterModule(new SocialJackpotPanelItemMaasModule(
                    NamedJackpot.Social,
                    SlotFeaturesDependencyConstantsProvider.JackpotDependencyConstantsProviders[NamedJackpot.Social].JackpotDependencyConstant,
                    jackpotItemType: JackpotItemStructureType.Safe,
                    SlotFeaturesDependencyConstantsProvider.JackpotDependencyConstantsProviders[NamedJackpot.Social].JackpotInstanceId));

            #region Popup

            // One popup module per tier key string, all with the same closing style. The keys are
            // plain strings, so a spelling mismatch with whatever consumes them would only show at
            // runtime.
            builder
                .RegisterModule(new JackpotPopupModule(
                    "mini",
                    PopupClosingStructureType.Around));
            builder
                .RegisterModule(new JackpotPopupModule(
                    "minor",
                    PopupClosingStructureType.Around));
            builder
                .RegisterModule(new JackpotPopupModule(
                    "major",
                    PopupClosingStructureType.Around));
            builder
                .RegisterModule(new JackpotPopupModule(
                    "grand",
                    PopupClosingStructureType.Around));
            builder
                .RegisterModule(new JackpotPopupModule(
                    "mega",
                    PopupClosingStructureType.Around));

            #endregion

            #region NamedJackpotItems

            // Each panel item is fed from the Local data source and marked Independent, so tiers
            // are configured not to update in step with one another.
            builder
                .RegisterModule(new JackpotPanelItemModule(
                    NamedJackpot.Mini,
                    JackpotDataSource.Local,
                    jackpotItemType: JackpotItemStructureType.Safe,
                    jackpotUpdateBehavior: JackpotUpdateBehavior.Independent));

            builder
                .RegisterModule(new JackpotPanelItemModule(
                    NamedJackpot.Minor,
                    JackpotDataSource.Local,
                    jackpotItemType: JackpotItemStructureType.Safe,
                    jackpotUpdateBehavior: JackpotUpdateBehavior.Independent));

            builder
                .RegisterModule(new JackpotPanelItemModule(
                    NamedJackpot.Major,
                    JackpotDataSource.Local,
                    jackpotItemType: JackpotItemStructureType.Safe,
                    jackpotUpdateBehavior: JackpotUpdateBehavior.Independent));

            builder
                .RegisterModule(new JackpotPanelItemModule(
                    NamedJackpot.Grand,
                    JackpotDataSource.Local,
                    jackpotItemType: JackpotItemStructureType.Safe,
                    jackpotUpdateBehavior: JackpotUpdateBehavior.Independent));

            #endregion

            #region ElementNamesMapping

            // The two panel layouts differ only in their root node, "jp_panel" versus
            // "jp_panel_wheel". Both use the element pattern "jackpot_{0}", where {0} is a
            // composite-format placeholder. The dictionary is built inside the lambda, so a
            // duplicate key would throw ArgumentException on the first resolve in a scope, not
            // when the container is built.
            builder
                .Register(c =>
                    new JackpotPanelNodesCommonStructureConfig
                    {
                        Panels = new Dictionary<string, JackpotPanelStructureSubConfig>
                        {
                            {
                                "Default", 
                                new JackpotPanelStructureSubConfig
                                {
                                    RootJackpotPanel = "jp_panel", 
                                    JackpotElementPattern = "jackpot_{0}"
                                }
                            },
                            {
                                "Custom", 
                                new JackpotPanelStructureSubConfig
                                {
                                    RootJackpotPanel = "jp_panel_wheel", 
                                    JackpotElementPattern = "jackpot_{0}"
                                }
                            }
                        }
                    })
                .As<IJackpotPanelNodesCommonStructureConfig>()
                .InstancePerLifetimeScope();

            // Ids run downward from Mini=5 to Social=1, the reverse of the integration indices
            // below. For every tier, id + index = 5, for example Major 3 + 2 and Social 1 + 4.
            // Changing one table without the other breaks that relation.
            builder
                .Register(c =>
                    new JackpotTypeToIdMappingConfig
                    {
                        TypeToIdMapping = new Dictionary<NamedJackpot, int>
                        {
                            { 
                                NamedJackpot.Mini, 
                                5
                            },
                            { 
                                NamedJackpot.Minor, 
                                4
                            },
                            { 
                                NamedJackpot.Major, 
                                3
                            },
                            { 
                                NamedJackpot.Grand, 
                                2
                            },
                            { 
                                NamedJackpot.Social, 
                                1
                            }
                        }
                    })
                .As<IJackpotTypeToIdMappingConfig>()
                .InstancePerLifetimeScope();
            
            // Slot-specific popup type mapping bound to the shared interface.
            builder
                .RegisterType<Slot421JackpotPopupTypeMapping>()
                .As<IJackpotPopupTypeMapping>()
                .InstancePerLifetimeScope();
            
            // Indices run 0 to 4 in tier order, Mini first and Social last. Although the config
            // class differs, its property is also named TypeToIdMapping.
            builder
                .Register(c =>
                    new JackpotTypeToIntegrationMappingConfig
                    {
                        TypeToIdMapping = new Dictionary<NamedJackpot, int>
                        {
                            { 
                                NamedJackpot.Mini, 
                                0
                            },
                            {
                                NamedJackpot.Minor, 
                                1
                            },
                            { 
                                NamedJackpot.Major, 
                                2
                            },
                            { 
                                NamedJackpot.Grand, 
                                3
                            },
                            {
                                NamedJackpot.Social, 
                                4
                            }
                        }
                    })
                .As<IJackpotTypeToIntegrationMappingConfig>()
                .InstancePerLifetimeScope();

            
            // Node ids for the social jackpot root and for the text element that shows the player
            // name.
            builder
                .Register(c =>
                    new SocialJackpotIntegrationStructureConfig
                    {
                        RootNodeId = "social_jackpot",
                        PlayerNameTextNodeId = "player_name_txt"
                    })
                .As<ISocialJackpotIntegrationStructureConfig>()
                .InstancePerLifetimeScope();

            #endregion
            
            #region Controllers

            // Registered only as its concrete type, with one instance per lifetime scope.
            builder
                .RegisterType<Slot421JackpotPopupController>()
                .InstancePerLifetimeScope();

            #endregion

            #region ElementsDataCalculator
            
            // There are four registrations of the same class, each supplying its tier to the
            // constructor parameter of type NamedJackpot through a TypedParameter. Resolving
            // IEnumerable<IJackpotElementDataCalculator> yields all four, Mini to Grand, in this
            // order. Resolving a single IJackpotElementDataCalculator returns the last one
            // registered, Grand.
            builder
                .RegisterType<Slot421JackpotElementDataCalculator>()
                .WithParameter(new TypedParameter(typeof(NamedJackpot), NamedJackpot.Mini))
                .As<IJackpotElementDataCalculator>()
                .InstancePerLifetimeScope();
            
            builder
                .RegisterType<Slot421JackpotElementDataCalculator>()
                .WithParameter(new TypedParameter(typeof(NamedJackpot), NamedJackpot.Minor))
                .As<IJackpotElementDataCalculator>()
                .InstancePerLifetimeScope();
            
            builder
                .RegisterType<Slot421JackpotElementDataCalculator>()
                .WithParameter(new TypedParameter(typeof(NamedJackpot), NamedJackpot.Major))
                .As<IJackpotElementDataCalculator>()
                .InstancePerLifetimeScope();
            
            builder
                .RegisterType<Slot421JackpotElementDataCalculator>()
                .WithParameter(new TypedParameter(typeof(NamedJackpot), NamedJackpot.Grand))
                .As<IJackpotElementDataCalculator>()
                .InstancePerLifetimeScope();

            // The data-provider argument is taken from the ISocialJackpotDataProvider registered
            // under the Social dependency constant, not from the default registration. The
            // provider is exposed both as the default ISocialJackpotMaxBetLogicProvider and under
            // that same name. No lifetime is set, so Autofac's default gives a new instance per
            // resolve. ExternallyOwned stops the container from disposing these instances, so
            // their owner must dispose them.
            builder
                .RegisterType<SocialJackpotAverageBetLogicProvider>()
                .WithParameter(ResolvedParameter.ForNamed<Slots.Common.API.Model.SocialJackpot.ISocialJackpotDataProvider>(
                    SlotFeaturesDependencyConstantsProvider.JackpotDependencyConstantsProviders[NamedJackpot.Social].JackpotDependencyConstant))
                .As<ISocialJackpotMaxBetLogicProvider>()
                .ExternallyOwned()
                .Named<ISocialJackpotMaxBetLogicProvider>(
                    SlotFeaturesDependencyConstantsProvider.JackpotDependencyConstantsProviders[NamedJackpot.Social].JackpotDependencyConstant);
            
            #endregion
        }
    }
}
