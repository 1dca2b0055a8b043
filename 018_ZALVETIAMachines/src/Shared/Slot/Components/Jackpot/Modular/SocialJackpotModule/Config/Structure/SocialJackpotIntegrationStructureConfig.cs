namespace ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.SocialJackpotModule.Config.Structure
{
    /// <summary>The social jackpot's nodes as a machine's jackpot module names them.</summary>
    public class SocialJackpotIntegrationStructureConfig : ISocialJackpotIntegrationStructureConfig
    {
        public string RootNodeId { get; set; }

        public string PlayerNameTextNodeId { get; set; }
    }
}
