namespace ZALVETIA.Machines.Shared.Slot.BuyBonus.Button
{
    /// <summary>Shows or hides the machine's buy bonus button.</summary>
    public interface IBuyBonusButtonVisibilityController
    {
        void ShowButton();

        void HideButton();
    }
}
