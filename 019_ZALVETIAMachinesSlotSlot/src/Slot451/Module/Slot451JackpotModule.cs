using System.Collections.Generic;
using Autofac;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.JackpotModule.Config.Data.Type;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.JackpotModule.Config.IntegrationStructure.Common;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.JackpotModule.Config.IntegrationStructure.JackpotId;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.JackpotModule.Module;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.PersonalJackpotModule.Controller;
using ZALVETIA.Machines.Slot.Slot.Slot451.Jackpot;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.Module
{
    /// <summary>
    /// Module class for Slot451 jackpot components: the jackpot panel and its personal jackpots' panel (the wheel's
    /// processor resets its won jackpot there), the jackpots' popups, and its jackpots' ids as its jackpots' config
    /// names them (mini 0, minor 1, major 2, grand 3, and super 5: its wheel config's sectors 1 and 5 win it, and its
    /// jackpots' config gives 5 to its icon 28, the one id it named no type for; a reading).
    /// </summary>
    public class Slot451JackpotModule : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterModule<JackpotPanelCommonModule>();
            builder.RegisterType<PersonalJackpotPanelController>().As<IPersonalJackpotPanelController>().InstancePerLifetimeScope();
            builder.RegisterModule(new Slot451PersonalJackpotPopupModule("mini", "minor", "major", "grand", "super"));
            // Its panel's nodes as 455's (invented: no file of 451 names them).
            builder.Register(c => new JackpotPanelNodesCommonStructureConfig
            {
                Panels = new Dictionary<string, JackpotPanelStructureSubConfig>
                {
                    { "Default", new JackpotPanelStructureSubConfig { RootJackpotPanel = "jackpot_panel_0", JackpotElementPattern = "jackpot_{0}" } }
                }
            }).As<IJackpotPanelNodesCommonStructureConfig>().InstancePerLifetimeScope();
            var ids = new Dictionary<NamedJackpot, int> { { NamedJackpot.Mini, 0 }, { NamedJackpot.Minor, 1 }, { NamedJackpot.Major, 2 }, { NamedJackpot.Grand, 3 },
                { NamedJackpot.Super, 5 } };
            builder.Register(c => new JackpotTypeToIdMappingConfig { TypeToIdMapping = ids }).As<IJackpotTypeToIdMappingConfig>().InstancePerLifetimeScope();
            builder.Register(c => new JackpotTypeToIntegrationMappingConfig { TypeToIdMapping = ids }).As<IJackpotTypeToIntegrationMappingConfig>().InstancePerLifetimeScope();
        }
    }
}
