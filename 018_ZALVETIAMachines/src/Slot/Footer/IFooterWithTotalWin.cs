using Evtero.Scene.V3;

namespace ZALVETIA.Machines.Slot.Footer
{
    /// <summary>
    /// A footer that shows the free spins' total win in its own text while they run, its free spins' texts shown or hidden
    /// with them.
    /// </summary>
    public interface IFooterWithTotalWin
    {
        BitmapTextNode TotalWinText { get; }

        void SetActiveFreeSpinsTexts(bool active);
    }
}
