namespace ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.JackpotModule.Config.IntegrationStructure.Common
{
    /// <summary>One jackpot panel: its root node, and the pattern that makes a jackpot's element id from its name.</summary>
    public class JackpotPanelStructureSubConfig
    {
        public string RootJackpotPanel { get; set; }

        public string JackpotElementPattern { get; set; }
    }
}
