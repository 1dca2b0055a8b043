using System.Collections.Generic;

namespace ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.JackpotModule.Config.IntegrationStructure.Common
{
    /// <summary>The jackpot panels' scene nodes as the machine's module sets them.</summary>
    public class JackpotPanelNodesCommonStructureConfig : IJackpotPanelNodesCommonStructureConfig
    {
        public Dictionary<string, JackpotPanelStructureSubConfig> Panels { get; set; }
    }
}
