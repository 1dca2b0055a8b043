using System.Collections.Generic;
using Autofac;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.JackpotModule.Config.IntegrationStructure.Common;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.JackpotModule.Module;
using ZALVETIA.Machines.Shared.Popups.Jackpot.Modules;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.JackpotModule.Config.Data.Type;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.PersonalJackpotModule.Controller;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.JackpotModule.Config.IntegrationStructure.JackpotId;
using ZALVETIA.Machines.Shared.Popups.Jackpot.Mapping;
using ZALVETIA.Machines.Shared.Popups.PersonalJackpot.Mapping;

namespace ZALVETIA.Machines.Slot.Slot.Slot417.Module;

/// <summary>
/// The jackpot panel the builder's default jackpot components take: its common parts and its nodes (the machine
/// describes no item of it; the panel's node names are invented, as 450's), and what its win lines' personal jackpots
/// take: the jackpot popups' shared parts (a popup's type by the personal jackpots' mapping), the panel's reset of a won
/// jackpot and the jackpots' ids (no file gives 417's: none is mapped).
/// </summary>
public class Slot417JackpotModule : Autofac.Module
{

     public Slot417JackpotModule()
    {
    }

    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterModule<JackpotPanelCommonModule>();
        builder.RegisterModule<JackpotPopupCommonModule>();
        builder.RegisterType<DefaultPersonalJackpotPopupTypeMapping>().As<IJackpotPopupTypeMapping>().InstancePerLifetimeScope();
        builder.Register(c => new JackpotTypeToIntegrationMappingConfig { TypeToIdMapping = new Dictionary<NamedJackpot, int>() })
            .As<IJackpotTypeToIntegrationMappingConfig>().InstancePerLifetimeScope();
        builder.RegisterType<PersonalJackpotPanelController>().As<IPersonalJackpotPanelController>().InstancePerLifetimeScope();
        builder.Register(c => new JackpotTypeToIdMappingConfig { TypeToIdMapping = new Dictionary<NamedJackpot, int>() })
            .As<IJackpotTypeToIdMappingConfig>().InstancePerLifetimeScope();
        builder.Register(c => new JackpotPanelNodesCommonStructureConfig
            {
                Panels = new Dictionary<string, JackpotPanelStructureSubConfig>
                {
                    { "BaseGame", new JackpotPanelStructureSubConfig { RootJackpotPanel = "jackpot", JackpotElementPattern = "jackpot_{0}" } }
                }
            })
            .As<IJackpotPanelNodesCommonStructureConfig>().InstancePerLifetimeScope();
    }
}
