namespace Slots.Common.Scene.Resources
{
    /// <summary>
    /// Tells a machine whether the face-lifted look (and the second lobby) is on, so that its footer and
    /// its buttons pick their resources. The host that loads the machine hands it in.
    /// </summary>
    public interface IFaceliftFeatureChecker
    {
        bool FaceliftEnabled();

        bool IsLobbyV2Enabled();
    }
}
