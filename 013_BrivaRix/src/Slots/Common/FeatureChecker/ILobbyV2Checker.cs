namespace Slots.Common.FeatureChecker
{
    /// <summary>
    /// Whether the user sees the second lobby.
    /// </summary>
    public interface ILobbyV2Checker
    {
        bool IsLobbyV2Enabled();
    }
}
