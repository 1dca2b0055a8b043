/*
 * Exposes a single read-only flag telling whether big and mega wins are locked.
 */
namespace ZALVETIA.Machines.Slot.ExtraWinsComponents
{
    public interface IBigMegaWinLocker
    {
        bool IsLockBigMegaWin
        {
            get;
        }
    }
}
