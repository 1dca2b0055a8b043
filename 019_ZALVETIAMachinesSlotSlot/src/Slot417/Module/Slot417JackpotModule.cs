using System.Collections.Generic;
using Autofac;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.JackpotModule.Config.IntegrationStructure.Common;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.JackpotModule.Module;

namespace ZALVETIA.Machines.Slot.Slot.Slot417.Module;

/// <summary>
/// The jackpot panel the builder's default jackpot components take: its common parts and its nodes (the machine
/// describes no item of it; the panel's node names are invented, as 450's).
/// </summary>
public class Slot417JackpotModule : Autofac.Module
{

     public Slot417JackpotModule()
    {
    }

    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterModule<JackpotPanelCommonModule>();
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
