namespace Slots.Common.Plugin.Model
{
    /// <summary>What a bonus request asks the server to do.</summary>
    public enum BonusAction
    {
        Start,
        Play,
        Select,
        Bonus,
        StartMiniGame
    }
}
