using Evtero;

namespace ZALVETIA.Machines.Shared.Slot.ReelEngineInfra
{
    /// <summary>
    /// The reels of a slot laid out as a rhombus (a reel's cells offset from its neighbours'), read and written by
    /// their cell (its reel and line): where a cell stands on the view, the icon it stopped on, and its icon set.
    /// </summary>
    public interface IRhombusReelEngine
    {
        Vector2D GetIconPositionOnReels(Point position);

        int GetStopedIconIndex(int reel, int line);

        void SetIconId(int reel, int line, int iconId);

        /// <summary>The cell's icon set at once, whether or not its reel has stopped.</summary>
        void ForceSetIconId(int reel, int line, int iconId);
    }
}
