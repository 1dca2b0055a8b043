/*
 * Registers with Autofac everything the slot's jackpot feature needs: shared panel and popup
 * modules, one panel item per named jackpot, scene node structure configs, two jackpot-to-number
 * mappings, an icon provider and the controller. Mini, Minor and Major items read from the slot's
 * own data source, while the Social item is tied to the dependency id given to the constructor.
 * Popups are keyed by lowercase strings rather than by NamedJackpot. Registrations marked
 * InstancePerLifetimeScope give each lifetime scope one shared instance.
 */
using Autofac;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.Slot.Slot424.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot424.Landing;
using ZALVETIA.Machines.Slot.Slot.Slot424.Module;
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Shared.Popups.Jackpot.Modules;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.Common.Controller;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.Common.Data;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.Common.Item.Factory;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.JackpotModule.Config.Data.Type;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.JackpotModule.Config.IntegrationStructure.Common;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.JackpotModule.Config.IntegrationStructure.JackpotId;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.JackpotModule.Module;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.SocialJackpotModule.Config.Structure;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.SocialJackpotModule.Module;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.PanelBased;
using ZALVETIA.Machines.Slot.Slot.Slot424.InstantWin;
using ZALVETIA.Machines.Shared.Slot.FastSpin;
using ZALVETIA.Machines.Shared.Slot.DynamicReelEngines;
using Evtero.Scene.V3;
using System.Collections.Generic;
using System.Linq;
using Configs = ZALVETIA.Machines.Slot.Slot.Slot424.Configs;

namespace ZALVETIA.Machines.Slot.Slot.Slot424.Module
{
    public class Slot424JackpotModule : Autofac.Module
    {
        /// <summary>
        /// Set once by the constructor and read only in Load, where it links the Social panel item
        /// to its source; no check is made, so a null or empty id passes straight into that module.
        /// </summary>
        private string _jackpotDependencyId;

        public Slot424JackpotModule(string jackpotDependencyId)
        {
            _jackpotDependencyId = jackpotDependencyId;
        }

        protected override void Load(Autofac.ContainerBuilder builder)
        {
            builder.RegisterModule<JackpotPanelCommonModule>();
            // The three standard jackpots differ only in their NamedJackpot value, so adding
            // another tier of this kind takes one more line here plus an entry in each mapping
            // config below.
            builder.RegisterModule(new JackpotPanelItemModule(NamedJackpot.Mini, JackpotDataSource.SlotDataSource, JackpotItemStructureType.StructureWithReferences, JackpotUpdateBehavior.Default));
            builder.RegisterModule(new JackpotPanelItemModule(NamedJackpot.Minor, JackpotDataSource.SlotDataSource, JackpotItemStructureType.StructureWithReferences, JackpotUpdateBehavior.Default));
            builder.RegisterModule(new JackpotPanelItemModule(NamedJackpot.Major, JackpotDataSource.SlotDataSource, JackpotItemStructureType.StructureWithReferences, JackpotUpdateBehavior.Default));
            // Unlike the items above, the Social item takes the dependency id instead of
            // JackpotDataSource.SlotDataSource, and it also takes a display title string.
            builder.RegisterModule(new SocialJackpotPanelItemMaasModule(NamedJackpot.Social, _jackpotDependencyId, JackpotItemStructureType.StructureWithReferences, "Koi Trio Social Jackpot"));

            builder.RegisterModule<JackpotPopupCommonModule>();
            builder.RegisterModule<SocialJackpotPanelCommonModule>();
            // Popup keys are plain strings, so a typo here is not caught at compile time; the set
            // includes "mega", which has no panel item or mapping entry in this module.
            builder.RegisterModule(new JackpotPopupModule("mini", Shared.Popups.PopupClosingStructureType.StructureWithReferences));
            builder.RegisterModule(new JackpotPopupModule("minor", Shared.Popups.PopupClosingStructureType.StructureWithReferences));
            builder.RegisterModule(new JackpotPopupModule("major", Shared.Popups.PopupClosingStructureType.StructureWithReferences));
            builder.RegisterModule(new JackpotPopupModule("mega", Shared.Popups.PopupClosingStructureType.StructureWithReferences));

            // One panel group, keyed BaseGame, with root node jackpot_BG; as a .NET composite
            // format string, jackpot_{0} formatted with the value minor becomes jackpot_minor.
            builder.Register(c =>
                new JackpotPanelNodesCommonStructureConfig
                {
                    Panels = new Dictionary<string, JackpotPanelStructureSubConfig>
                    {
                        { "BaseGame", new JackpotPanelStructureSubConfig { RootJackpotPanel = "jackpot_BG", JackpotElementPattern = "jackpot_{0}" } }
                    }
                }).As<IJackpotPanelNodesCommonStructureConfig>().InstancePerLifetimeScope();
            builder.Register(c =>
                new SocialJackpotIntegrationStructureConfig
                {
                    RootNodeId = "social_jp",
                    PlayerNameTextNodeId = "player_name_txt"
                }).As<ISocialJackpotIntegrationStructureConfig>().InstancePerLifetimeScope();

            // Mini maps to 0, Minor to 1, Major to 2 and Social to 3.
            builder.Register(c =>
                new JackpotTypeToIdMappingConfig
                {
                    TypeToIdMapping = new Dictionary<NamedJackpot, int>
                    {
                        { NamedJackpot.Mini, 0 },
                        { NamedJackpot.Minor, 1 },
                        { NamedJackpot.Major, 2 },
                        { NamedJackpot.Social, 3 }
                    }
                }).As<IJackpotTypeToIdMappingConfig>().InstancePerLifetimeScope();

            // Holds the same four pairs as the previous config but under a separate interface, so
            // changing an index in one does not change the other; keep them in step by hand when
            // they should agree.
            builder.Register(c =>
                new JackpotTypeToIntegrationMappingConfig
                {
                    TypeToIdMapping = new Dictionary<NamedJackpot, int>
                    {
                        { NamedJackpot.Mini, 0 },
                        { NamedJackpot.Minor, 1 },
                        { NamedJackpot.Major, 2 },
                        { NamedJackpot.Social, 3 }
                    }
                }).As<IJackpotTypeToIntegrationMappingConfig>().InstancePerLifetimeScope();

            // Takes the values of JackpotIconsByIconsCountOnReel in the dictionary's enumeration
            // order, and needs Slot424MainConfig to be resolvable from this container. With no
            // lifetime call, Autofac's default of instance per dependency applies, so each resolve
            // builds a new provider and a new array.
            builder.Register(c =>
                new JackpotIconsProvider(c.Resolve<Slot424MainConfig>().IconsConfig.JackpotIconsByIconsCountOnReel.Values.ToArray()));

            builder.RegisterType<Slot424JackpotController>().InstancePerLifetimeScope();
        }
    }
}
