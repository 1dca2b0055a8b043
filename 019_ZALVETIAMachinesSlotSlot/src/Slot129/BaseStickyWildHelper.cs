using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.Slot.Slot129
{
    /// <summary>
    /// The sticky wild of a machine's free spins: its icon, and whether an answer plays it (the answer holds the sticky
    /// cells, even none yet); the machines' helpers narrow it to their modes.
    /// </summary>
    public class BaseStickyWildHelper
    {
        public BaseStickyWildHelper(int stickyWildId)
        {
            StickyIconIndex = stickyWildId;
        }

        public int StickyIconIndex { get; }

        public virtual bool IsActive(SpinResponse response) => response?.StickyIndexes != null;
    }
}
