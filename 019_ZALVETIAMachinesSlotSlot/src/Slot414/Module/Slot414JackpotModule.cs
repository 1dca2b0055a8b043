/*
 * Registers Slot414's jackpot setup in an Autofac container: panel items for Mini, Minor and Major
 * fed from local statistics, timed popups, a social jackpot panel item, and the configs that map
 * jackpot types to ids, panel nodes, integration indices and paytable icons. Several registrations
 * resolve other services when they are built. The paytable icon mapping reads the type-to-id
 * mapping, which in turn reads Slot414MainConfig, so that chain has to be resolvable in the same
 * scope.
 */
using Autofac;
using ZALVETIA.Machines.Shared.Popups;
using ZALVETIA.Machines.Shared.Popups.Jackpot.Mapping;
using ZALVETIA.Machines.Shared.Popups.Jackpot.Modules;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.Common.Controller;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.Common.Data;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.Common.Item.Factory;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.JackpotModule.Config.Data.Paytable;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.JackpotModule.Config.Data.Type;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.JackpotModule.Config.IntegrationStructure.Common;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.JackpotModule.Config.IntegrationStructure.JackpotId;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.JackpotModule.Module;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.SocialJackpotModule.Config.Structure;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.SocialJackpotModule.Module;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.PanelBased;
using ZALVETIA.Machines.Slot.Slot.Slot367.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot414.Configs;
using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot414.Module {
    /// <summary>
    /// Module which registers the Slot414's jackpots and their dependencies.
    /// </summary>
    public class Slot414JackpotModule : Autofac.Module {
        /// <summary>
        /// Root node names for the "Default" and "Custom" panel layouts registered below.
        /// </summary>
        private const string JackpotPanelBase = "jackpot_panel_base";
        private const string JackpotPanelCustom = "jackpot_panel_extended";

        /// <summary>
        /// Set once by the constructor and used only as the dependency argument of the social
        /// jackpot panel item module.
        /// </summary>
        private readonly string _socialJackpotDependencyConstant;

        public Slot414JackpotModule(string socialJackpotDependencyConstant) {
            _socialJackpotDependencyConstant = socialJackpotDependencyConstant;
        }

        protected override void Load(ContainerBuilder builder) {
            builder.RegisterModule<JackpotPanelCommonModule>();

            builder.RegisterModule<JackpotPopupCommonModule>();

            builder.RegisterModule(new JackpotPanelItemModule(
                NamedJackpot.Mini,
                JackpotDataSource.LocalStatistics,
                JackpotItemStructureType.JackpotLabel,
                JackpotUpdateBehavior.Default
            ));
            builder.RegisterModule(new JackpotPanelItemModule(
                NamedJackpot.Minor,
                JackpotDataSource.LocalStatistics,
                JackpotItemStructureType.JackpotLabel,
                JackpotUpdateBehavior.Default
            ));
            builder.RegisterModule(new JackpotPanelItemModule(
                NamedJackpot.Major,
                JackpotDataSource.LocalStatistics,
                JackpotItemStructureType.JackpotLabel,
                JackpotUpdateBehavior.Default
            ));
            
            // Popups are keyed by lowercase name strings and all close on a timer; "mega" gets a
            // popup here even though no panel item is registered for it.
            builder.RegisterModule(new JackpotPopupModule("mini", PopupClosingStructureType.Timed));
            builder.RegisterModule(new JackpotPopupModule("minor", PopupClosingStructureType.Timed));
            builder.RegisterModule(new JackpotPopupModule("major", PopupClosingStructureType.Timed));
            builder.RegisterModule(new JackpotPopupModule("mega", PopupClosingStructureType.Timed));
            builder.RegisterType<Slot414JackpotPopupTypeMapping>().As<IJackpotPopupTypeMapping>().InstancePerLifetimeScope();

            builder.RegisterModule<SocialJackpotPanelCommonModule>();
            builder.RegisterModule(new SocialJackpotPanelItemMaasModule(
                NamedJackpot.SocialJackpot,
                _socialJackpotDependencyConstant,
                JackpotItemStructureType.JackpotLabel,
                "Purr-Sian Pharaoh social jackpot"
            ));

            // The ids come from Slot414MainConfig's jackpot data rather than constants, so they
            // follow whatever that config holds in each lifetime scope.
            builder.Register(c => new JackpotTypeToIdMappingConfig {
                TypeToIdMapping = c.Resolve<Slot414MainConfig>().JackpotConfig.TypeToIdMapping
            }).As<IJackpotTypeToIdMappingConfig>().InstancePerLifetimeScope();

            // Both layouts use the same element pattern, "jackpot_{0}", and differ only in their
            // root panel node.
            builder.Register(c => new JackpotPanelNodesCommonStructureConfig {
                Panels = new Dictionary<string, JackpotPanelStructureSubConfig> {
                    { 
                        "Default", new JackpotPanelStructureSubConfig {
                            RootJackpotPanel = JackpotPanelBase,
                            JackpotElementPattern = "jackpot_{0}"
                        }
                    },
                    { 
                        "Custom", new JackpotPanelStructureSubConfig {
                            RootJackpotPanel = JackpotPanelCustom,
                            JackpotElementPattern = "jackpot_{0}"
                        }
                    }
                }
            }).As<IJackpotPanelNodesCommonStructureConfig>().InstancePerLifetimeScope();

            // Fixed integration indices 0 to 3, independent of the configured jackpot ids used
            // elsewhere in this module.
            builder.Register(c => new JackpotTypeToIntegrationMappingConfig {
                TypeToIdMapping = new Dictionary<NamedJackpot, int> {
                    { NamedJackpot.Mini, 0 },
                    { NamedJackpot.Minor, 1 },
                    { NamedJackpot.Major, 2 },
                    { NamedJackpot.SocialJackpot, 3 }
                }
            }).As< IJackpotTypeToIntegrationMappingConfig>().InstancePerLifetimeScope();

            // With no As or lifetime call, Autofac's defaults apply, so this is resolved as
            // JackpotIconsProvider itself and built anew for each dependency, each time reading
            // Slot367IconsConfig's cash icon ids.
            builder.Register(c => new JackpotIconsProvider(
                c.Resolve<Slot367IconsConfig>().CashIconIds
            ));

            builder.Register(c => new SocialJackpotIntegrationStructureConfig {
                RootNodeId = "social_jp",
                PlayerNameTextNodeId = "player_name_txt",
            }).As<ISocialJackpotIntegrationStructureConfig>().InstancePerLifetimeScope();

            // Keys are the configured jackpot ids and values are icon indices 0 to 3; if the
            // config maps Mini to 7, the entry is 7 → 0. If any of the four types is missing from
            // TypeToIdMapping, the indexer throws KeyNotFoundException during resolve. If two
            // types share an id, the dictionary initializer throws ArgumentException.
            builder.Register(c => new JackpotPaytableIconToIdMappingConfig {
                JackpotIdToIconId = new Dictionary<int, int> {
                    { c.Resolve<IJackpotTypeToIdMappingConfig>().TypeToIdMapping[NamedJackpot.Mini], 0 },
                    { c.Resolve<IJackpotTypeToIdMappingConfig>().TypeToIdMapping[NamedJackpot.Minor], 1 },
                    { c.Resolve<IJackpotTypeToIdMappingConfig>().TypeToIdMapping[NamedJackpot.Major], 2 },
                    { c.Resolve<IJackpotTypeToIdMappingConfig>().TypeToIdMapping[NamedJackpot.SocialJackpot], 3 }
                }
            }).As<IJackpotPaytableIconToIdMappingConfig>().InstancePerLifetimeScope();
        }
    }
}
