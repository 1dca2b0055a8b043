namespace ZALVETIA.Common.Advertising.Abstract
{
    /// <summary>
    /// The ad mediation service's settings: the app's id with it and the plug-in that the game reports itself through.
    /// </summary>
    public interface IRewardedVideoPluginSettings
    {
        string AppId { get; }

        string PluginVersion { get; }

        string PluginType { get; }
    }
}
