namespace Slots.Common.Plugin
{
    /// <summary>The features the lobby turns on for a machine plugin.</summary>
    public class PluginFeatures
    {
        public bool IsAutoSpinEnabled { get; set; }

        public bool IsBigWinEnabled { get; set; }

        public bool IsMegaWinEnabled { get; set; }
    }
}
