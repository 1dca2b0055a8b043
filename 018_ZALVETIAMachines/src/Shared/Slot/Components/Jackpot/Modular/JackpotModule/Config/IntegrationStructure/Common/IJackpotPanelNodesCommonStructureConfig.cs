using System.Collections.Generic;

namespace ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.JackpotModule.Config.IntegrationStructure.Common
{
    /// <summary>The jackpot panels' scene nodes by the panel's layout name (a game mode's, or "Default").</summary>
    public interface IJackpotPanelNodesCommonStructureConfig
    {
        Dictionary<string, JackpotPanelStructureSubConfig> Panels { get; }
    }
}
