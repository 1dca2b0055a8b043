namespace Slots.Common.UpgradeButton
{
    /// <summary>The footer's upgrade button is to be hidden.</summary>
    public class UpgradeButtonHideEvent
    {
    }
}
