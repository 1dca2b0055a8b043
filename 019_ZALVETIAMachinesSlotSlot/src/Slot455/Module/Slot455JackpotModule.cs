/*
 * Registers the shared jackpot panel module and two Slot455 configs: the node names used for the
 * jackpot panel and its elements, and an integer id for each named jackpot. Neither config has a
 * lifetime, so each resolve builds a new object and a new dictionary.
 */
using System.Collections.Generic;
using Autofac;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.JackpotModule.Config.IntegrationStructure.Common;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.JackpotModule.Config.IntegrationStructure.JackpotId;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.JackpotModule.Module;

namespace ZALVETIA.Machines.Slot.Slot.Slot455.Module
{
    public class Slot455JackpotModule : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // The jackpot panel its re-spins' workers switch.
            builder.RegisterModule<JackpotPanelCommonModule>();
            // Only one panel, keyed "Default", is defined; JackpotElementPattern is a
            // composite-format pattern with a single {0} slot.
            builder.Register<JackpotPanelNodesCommonStructureConfig>(c => new()
            {
                Panels = new Dictionary<string, JackpotPanelStructureSubConfig>()
                {
                    {
                        "Default",
                        new JackpotPanelStructureSubConfig()
                        {
                            RootJackpotPanel = "jackpot_panel_0",
                            JackpotElementPattern = "jackpot_{0}"
                        }
                    }
                }
            }).AsSelf().As<IJackpotPanelNodesCommonStructureConfig>();
			
            // Each of the five named jackpots gets a distinct id from 0 to 4; a NamedJackpot with
            // no entry stays unmapped here.
            builder.Register<JackpotTypeToIntegrationMappingConfig>(c => new ()
            {
                TypeToIdMapping = new Dictionary<NamedJackpot, int>()
                {
                    { NamedJackpot.Mini, 0 },
                    { NamedJackpot.Minor, 1 },
                    { NamedJackpot.Major, 2 },
                    { NamedJackpot.Grand, 3 },
                    { NamedJackpot.SocialBooster, 4 }
                }
            }).AsSelf().As<IJackpotTypeToIntegrationMappingConfig>();
        }
    }
}
