namespace ZALVETIA.Machines.Shared.Slot.Components.CustomFreeSpinsIndicator
{
    /// <summary>Several free spins' indicators shown and hidden together (a double grid's two sides).</summary>
    public interface ICustomFreeSpinsIndicatorControllerFacade
    {
        void ShowIndicator(bool isRestore);

        void HideIndicator();

        void UpdateIndicator(int value);
    }
}
