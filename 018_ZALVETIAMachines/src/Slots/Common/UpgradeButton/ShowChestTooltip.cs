namespace Slots.Common.UpgradeButton
{
    /// <summary>The tooltip of the footer's chest (upgrade) button is to be shown.</summary>
    public class ShowChestTooltip
    {
    }
}
