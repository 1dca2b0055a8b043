/*
 * Configures the jackpot side of this slot: common jackpot panel and popup modules, a single
 * Social jackpot item, and the config objects that map jackpot types to integration ids and panel
 * roots to node names. It also registers the social jackpot controller and an anticipation
 * component. That component combines the spin response, the double respins counter, conditions,
 * the state machine and four sticky-icon providers. All registrations are scoped per lifetime
 * scope, except for what the included modules define.
 */
using System.Collections.Generic;
using Autofac;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.Common.Item.Factory;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.JackpotModule.Config.IntegrationStructure.Common;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.JackpotModule.Module;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.SocialJackpotModule.Module;
using ZALVETIA.Machines.Shared.Slot.SlotFeatures;
using ZALVETIA.Machines.Shared.Popups;
using ZALVETIA.Machines.Shared.Popups.Jackpot.Modules;
using ZALVETIA.Machines.Slot.Slot.Slot409.Jackpot;
using ZALVETIA.Machines.Shared.Popups.Jackpot.Mapping;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.JackpotModule.Config.IntegrationStructure.JackpotId;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.SocialJackpotModule.Config.Structure;
using ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Feature.Provider;
using ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.SocialJackpot;
using ZALVETIA.Machines.Core.BaseGame.GenericStateMachine;
using ZALVETIA.Machines.Core.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.Module
{
    public class Slot409JackpotModule : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterModule<JackpotPanelCommonModule>();
            builder.RegisterModule<SocialJackpotPanelCommonModule>();
            // The dependency constant and the instance id both come from the Social entry of the
            // same provider table, so the item module and the integration refer to one jackpot
            // entry.
            builder.RegisterModule(new SocialJackpotPanelItemMaasModule(
                NamedJackpot.Social,
                SlotFeaturesDependencyConstantsProvider.JackpotDependencyConstantsProviders[NamedJackpot.Social].JackpotDependencyConstant,
                JackpotItemStructureType.New,
                SlotFeaturesDependencyConstantsProvider.JackpotDependencyConstantsProviders[NamedJackpot.Social].JackpotInstanceId));
            builder.RegisterModule<JackpotPopupCommonModule>();


            // Popups
            builder.RegisterModule(new JackpotPopupModule("mega", PopupClosingStructureType.OnlySpinPanelClick));
            // Popup type mapping for this slot replaces a generic one through the
            // IJackpotPopupTypeMapping service. It sits next to the single "mega" popup module
            // registered above.
            builder.RegisterType<Slot409JackpotPopupTypeMapping>().As<IJackpotPopupTypeMapping>().InstancePerLifetimeScope();


            // Only NamedJackpot.Social is mapped, to 3, so any other jackpot type has no
            // integration id in this config.
            builder.Register(c => new JackpotTypeToIntegrationMappingConfig
            {
                TypeToIdMapping = new Dictionary<NamedJackpot, int>
                {
                    {NamedJackpot.Social, 3}
                }
            }).As<IJackpotTypeToIntegrationMappingConfig>().InstancePerLifetimeScope();

            // Three panel roots are keyed by game mode: "BaseGame", "ReSpins" and "DoubleReSpins".
            // Each uses the composite format "jackpot_{0}" for its elements, so formatting with a
            // value such as "mega" gives "jackpot_mega".
            builder.Register(c => new JackpotPanelNodesCommonStructureConfig
            {
                Panels = new Dictionary<string, JackpotPanelStructureSubConfig>
                {
                    {
                        "BaseGame",
                        new JackpotPanelStructureSubConfig
                        {
                            RootJackpotPanel             = "jackpot_BG",
                            JackpotElementPattern        = "jackpot_{0}"
                        }
                    },
                    {
                        "ReSpins",
                        new JackpotPanelStructureSubConfig
                        {
                            RootJackpotPanel             = "jackpot_RS_1",
                            JackpotElementPattern        = "jackpot_{0}",
                        }
                    },
                    {
                        "DoubleReSpins",
                        new JackpotPanelStructureSubConfig
                        {
                            RootJackpotPanel = "jackpot_RS_2",
                            JackpotElementPattern = "jackpot_{0}",
                        }
                    },
                }
            }).As<IJackpotPanelNodesCommonStructureConfig>().InstancePerLifetimeScope();

            // Supplies the node ids for the social jackpot root and the player name text that the
            // social jackpot integration uses.
            builder.Register(c => new SocialJackpotIntegrationStructureConfig
            {
                RootNodeId = "social_jp", PlayerNameTextNodeId = "player_name_txt"
            }).As<ISocialJackpotIntegrationStructureConfig>().InstancePerLifetimeScope();

            // Registered as its concrete type only, so consumers must request
            // Slot409SocialJackpotController itself rather than an interface.
            builder.RegisterType<Slot409SocialJackpotController>()
                   .InstancePerLifetimeScope();


            // Arguments are positional, so their order must match the constructor. The four
            // sticky-icon providers are named "RegularReSpinsFromFs", "DoubleReSpinsFromFs",
            // "RegularReSpins" and "DoubleReSpins", covering regular and double respins with and
            // without "FromFs". Each name must be registered or resolution fails.
            builder.Register(
                       c => new Slot409SjPanelAnticipationComponent(
                                c.Resolve<IResponseProvider<SpinResponse>>(),
                                c.Resolve<ReSpins.Counter.Slot409DoubleRsCounterProvider>(),
                                c.Resolve<ZALVETIA.Machines.Core.Conditions.IConditionProvider>(),
                                c.Resolve<Shared.Slot.Components.Jackpot.Modular.SocialJackpotModule.Animation.Anticipation.ISocialJackpotItemAnticipationController>(),
                                c.ResolveNamed<ISlot409StickyIconsProvider>("RegularReSpinsFromFs"),
                                c.ResolveNamed<ISlot409StickyIconsProvider>("DoubleReSpinsFromFs"),
                                c.ResolveNamed<ISlot409StickyIconsProvider>("RegularReSpins"),
                                c.ResolveNamed<ISlot409StickyIconsProvider>("DoubleReSpins"),
                                c.Resolve<IGameStateMachine<SpinResponse>>()
                            )
                   )
                   .InstancePerLifetimeScope();
        }
    }
}
