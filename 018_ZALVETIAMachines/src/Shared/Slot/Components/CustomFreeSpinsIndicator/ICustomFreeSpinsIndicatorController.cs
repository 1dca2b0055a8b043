namespace ZALVETIA.Machines.Shared.Slot.Components.CustomFreeSpinsIndicator
{
    public interface ICustomFreeSpinsIndicatorController
    {
        void ShowIndicator(bool isRestore);
        void HideIndicator();
        void UpdateIndicator(int value);
        /// <summary>
        /// Returns nothing to await, unlike the re-spins controller's cancellable async version.
        /// </summary>
        void PlayExtraSpinsWon();
        /// <summary>Plays the counter's state of that name (a machine's own, such as a doubled game's).</summary>
        void CustomState(string state);
    }
}
