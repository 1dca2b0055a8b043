/*
 * Configures the container for this slot's jackpot features through one Autofac module whose Load
 * method is its only code. It adds shared panel and popup modules and one panel item module per
 * named jackpot: MAJOR, GRAND and ULTIMATE use the social variant keyed by dependency constants,
 * while MINI and MINOR use the generic one. It also adds five popup modules, node-name and
 * id-mapping configs, and three average-bet logic providers. The per-jackpot dependency constants
 * passed to the social panel item modules are the same names used for the bet logic providers at
 * the end.
 */
using System.Collections.Generic;
using Autofac;
using Autofac.Core;
using ZALVETIA.Machines.Shared.Slot.Components;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.Common.Data;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.Common.Item.Factory;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.Common.Controller;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.Common.Provider;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.JackpotModule.Config.Data;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.JackpotModule.Config.Data.Type;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.JackpotModule.Config.IntegrationStructure.Common;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.JackpotModule.Config.IntegrationStructure.JackpotId;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.JackpotModule.Module;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.PersonalJackpotModule.Providers;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.SocialJackpotModule.Config.Structure;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.SocialJackpotModule.Logic;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.SocialJackpotModule.Module;
using ZALVETIA.Machines.Shared.Popups;
using ZALVETIA.Machines.Shared.Popups.Jackpot.Modules;
using ZALVETIA.Machines.Shared.Slot.SlotFeatures;
using ZALVETIA.Machines.Slot.Slot.Slot450.Features.Wheel.Popup;
using Slots.Common.API.Model.SocialJackpot;
using static ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.Common.Controller.JackpotUpdateBehavior;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Module
{
    /// <summary>
    /// Autofac calls Load to apply these registrations to the builder the module is registered
    /// with.
    /// </summary>
    public class Slot450JackpotModule : Autofac.Module
    {
        /// <summary>
        /// Most registrations use InstancePerLifetimeScope, so each lifetime scope shares one
        /// instance; the three bet logic providers at the end are the exception.
        /// </summary>
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<PersonalJackpotConfigsProvider>().InstancePerLifetimeScope();
            builder.RegisterType<JackpotFeatureProvider>().InstancePerLifetimeScope();
            
            builder
                .RegisterModule<JackpotPanelCommonModule>();
            
            // The dependency constant and instance id for each social jackpot are looked up in
            // SlotFeaturesDependencyConstantsProvider while Load runs, not when a service is later
            // resolved.
            builder
                .RegisterModule(new SocialJackpotPanelItemMaasModule(
                    NamedJackpot.MAJOR,
                    SlotFeaturesDependencyConstantsProvider.JackpotDependencyConstantsProviders[NamedJackpot.MAJOR].JackpotDependencyConstant,
                    JackpotItemStructureType.ComplexType1,
                    SlotFeaturesDependencyConstantsProvider.JackpotDependencyConstantsProviders[NamedJackpot.MAJOR].JackpotInstanceId));
            
            builder
                .RegisterModule(new SocialJackpotPanelItemMaasModule(
                    NamedJackpot.GRAND,
                    SlotFeaturesDependencyConstantsProvider.JackpotDependencyConstantsProviders[NamedJackpot.GRAND].JackpotDependencyConstant,
                    JackpotItemStructureType.ComplexType1,
                    SlotFeaturesDependencyConstantsProvider.JackpotDependencyConstantsProviders[NamedJackpot.GRAND].JackpotInstanceId));
            
            builder
                .RegisterModule(new SocialJackpotPanelItemMaasModule(
                    NamedJackpot.ULTIMATE,
                    SlotFeaturesDependencyConstantsProvider.JackpotDependencyConstantsProviders[NamedJackpot.ULTIMATE].JackpotDependencyConstant,
                    JackpotItemStructureType.ComplexType1,
                    SlotFeaturesDependencyConstantsProvider.JackpotDependencyConstantsProviders[NamedJackpot.ULTIMATE].JackpotInstanceId));
            
            builder
                .RegisterModule<JackpotPopupCommonModule>();

            builder
                .RegisterModule<SocialJackpotPanelCommonModule>();


            // MINI and MINOR take the generic panel item module with the social jackpot data
            // source and refresh by UpdateBehavior_OnJackpotDataModelUpdate, which is imported
            // through the static using of JackpotUpdateBehavior.
            builder
                .RegisterModule(new JackpotPanelItemModule(
                    NamedJackpot.MINI,
                    JackpotDataSource.SocialJackpot,
                    JackpotItemStructureType.ComplexType1,
                    UpdateBehavior_OnJackpotDataModelUpdate));

            builder
                .RegisterModule(new JackpotPanelItemModule(
                    NamedJackpot.MINOR,
                    JackpotDataSource.SocialJackpot,
                    JackpotItemStructureType.ComplexType1,
                    UpdateBehavior_OnJackpotDataModelUpdate));
            
            // Popup modules are keyed by lowercase strings, not NamedJackpot values, and nothing
            // here links the two, so a key change must be made by hand; all five use the simple
            // closing structure.
            builder
                .RegisterModule(new JackpotPopupModule("mini", PopupClosingStructureType.Simple));
            
            builder
                .RegisterModule(new JackpotPopupModule("minor", PopupClosingStructureType.Simple));
            
            builder
                .RegisterModule(new JackpotPopupModule("major", PopupClosingStructureType.Simple));
            
            builder
                .RegisterModule(new JackpotPopupModule("grand", PopupClosingStructureType.Simple));
            
            builder
                .RegisterModule(new JackpotPopupModule("mega", PopupClosingStructureType.Simple));
            
            // Only the BaseGame panel is described, with jackpot as its root node;
            // JackpotElementPattern is a composite format string, so formatting it with the
            // argument mini would give jackpot_mini.
            builder.Register(c => new JackpotPanelNodesCommonStructureConfig
                {
                    Panels = new Dictionary<string, JackpotPanelStructureSubConfig>
                    {
                        {
                            "BaseGame", new JackpotPanelStructureSubConfig
                            {
                                RootJackpotPanel = "jackpot",
                                JackpotElementPattern = "jackpot_{0}"
                            }
                        }
                    }
                })
                .As<IJackpotPanelNodesCommonStructureConfig>()
                .InstancePerLifetimeScope();
            
            // Names the social jackpot nodes: social_jp as the root and player_name_txt for the
            // player name text.
            builder.Register(c => new SocialJackpotIntegrationStructureConfig
                {
                    RootNodeId = "social_jp",
                    PlayerNameTextNodeId = "player_name_txt"
                })
                .As<ISocialJackpotIntegrationStructureConfig>()
                .InstancePerLifetimeScope();

            // Maps the five NamedJackpot values to 0 through 4; the lambda builds a new dictionary
            // for every lifetime scope, so scopes never share one instance.
            builder.Register(c => new JackpotTypeToIdMappingConfig
                {
                    TypeToIdMapping = new Dictionary<NamedJackpot, int>
                    {
                        {NamedJackpot.MINI, 0},
                        {NamedJackpot.MINOR, 1},
                        {NamedJackpot.MAJOR, 2},
                        {NamedJackpot.GRAND, 3},
                        {NamedJackpot.ULTIMATE, 4}
                    }
                })
                .As<IJackpotTypeToIdMappingConfig>()
                .InstancePerLifetimeScope();
            
            // Holds the same five pairs as the id mapping above but is exposed through a separate
            // interface, so editing one table leaves the other unchanged.
            builder.Register(c => new JackpotTypeToIntegrationMappingConfig
                {
                    TypeToIdMapping = new Dictionary<NamedJackpot, int>
                    {
                        {NamedJackpot.MINI, 0},
                        {NamedJackpot.MINOR, 1},
                        {NamedJackpot.MAJOR, 2},
                        {NamedJackpot.GRAND, 3},
                        {NamedJackpot.ULTIMATE, 4}
                    }
                })
                .As<IJackpotTypeToIntegrationMappingConfig>()
                .InstancePerLifetimeScope();

            // Registered only as its concrete type, so consumers must request
            // Slot450JackpotPopupController itself.
            builder.RegisterType<Slot450JackpotPopupController>().InstancePerLifetimeScope();
            // No lifetime is set, so Autofac's default of a new instance per resolve applies, and
            // ExternallyOwned stops the container from disposing it. WithParameter fills the
            // constructor's ISocialJackpotDataProvider from the service named with the MAJOR
            // dependency constant, and the provider is itself named with that constant; without
            // such a named data provider the parameter cannot be supplied. All three registrations
            // also use an unnamed As, so an unnamed resolve of ISocialJackpotMaxBetLogicProvider
            // gets the last one registered.
            builder.RegisterType<SocialJackpotAverageBetLogicProvider>()
                .As<ISocialJackpotMaxBetLogicProvider>().ExternallyOwned()
                .WithParameter(ResolvedParameter.ForNamed<ISocialJackpotDataProvider>(SlotFeaturesDependencyConstantsProvider.JackpotDependencyConstantsProviders[NamedJackpot.MAJOR].JackpotDependencyConstant))
                .Named<ISocialJackpotMaxBetLogicProvider>(SlotFeaturesDependencyConstantsProvider.JackpotDependencyConstantsProviders[NamedJackpot.MAJOR].JackpotDependencyConstant);
            // Same pattern, keyed by the GRAND dependency constant.
            builder.RegisterType<SocialJackpotAverageBetLogicProvider>()
                .As<ISocialJackpotMaxBetLogicProvider>().ExternallyOwned()
                .WithParameter(ResolvedParameter.ForNamed<ISocialJackpotDataProvider>(SlotFeaturesDependencyConstantsProvider.JackpotDependencyConstantsProviders[NamedJackpot.GRAND].JackpotDependencyConstant))
                .Named<ISocialJackpotMaxBetLogicProvider>(SlotFeaturesDependencyConstantsProvider.JackpotDependencyConstantsProviders[NamedJackpot.GRAND].JackpotDependencyConstant);
            // Same pattern, keyed by the ULTIMATE constant; as the last registration, it is what
            // an unnamed resolve returns.
            builder.RegisterType<SocialJackpotAverageBetLogicProvider>()
                .As<ISocialJackpotMaxBetLogicProvider>().ExternallyOwned()
                .WithParameter(ResolvedParameter.ForNamed<ISocialJackpotDataProvider>(SlotFeaturesDependencyConstantsProvider.JackpotDependencyConstantsProviders[NamedJackpot.ULTIMATE].JackpotDependencyConstant))
                .Named<ISocialJackpotMaxBetLogicProvider>(SlotFeaturesDependencyConstantsProvider.JackpotDependencyConstantsProviders[NamedJackpot.ULTIMATE].JackpotDependencyConstant);
        }
    }
}
