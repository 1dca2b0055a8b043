namespace ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.SocialJackpotModule.Config.Structure
{
    /// <summary>The social jackpot's nodes in the slot's scene: its root and the text of its last winner's name.</summary>
    public interface ISocialJackpotIntegrationStructureConfig
    {
        string RootNodeId { get; }

        string PlayerNameTextNodeId { get; }
    }
}
