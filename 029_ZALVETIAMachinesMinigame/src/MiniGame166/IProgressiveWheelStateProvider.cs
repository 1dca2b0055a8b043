/*
 * Per-sector lookup for a wheel: state names, win and sparkle states, numeric and formatted
 * values, and change tracking fed from a wheel item.
 */
namespace ZALVETIA.Machines.Minigame.MiniGame166
{
    interface IProgressiveWheelStateProvider
    {
        string GetState(int sectorIndex);
        string GetWinState(int sectorIndex);
        string GetSparkleState(int sectorIndex);
        double GetValue(int sectorIndex);
        string GetFormatedValue(int sectorIndex);
        bool TrySetChangedWheelsData(WheelItem relevantWheel);
        bool IsSectorChanged(int sectorIndex);
    }
}
