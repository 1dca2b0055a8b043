namespace Slots.Common.Config
{
    /// <summary>
    /// The client's settings for all its stages that the dynamic config gives: whether the ad exchange runs
    /// (other:perion_enabled, an invented key; off where the config has none).
    /// </summary>
    public class GlobalClientSettings
    {
        public GlobalClientSettings(IDynamicConfig dynamicConfig)
        {
            IsPerionEnabled = dynamicConfig.GetValueSafe<bool>("other:perion_enabled");
        }

        public bool IsPerionEnabled { get; }
    }
}
