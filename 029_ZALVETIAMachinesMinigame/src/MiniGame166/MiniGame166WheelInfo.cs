namespace ZALVETIA.Machines.Minigame.MiniGame166
{
    /// <summary>A wheel of the progressive bonus: where it stops, whether it plays and its sectors' states.</summary>
    internal class MiniGame166WheelInfo : WheelInfo
    {
        public int StopIndex { get; set; }

        public int SectorIndex { get; set; }

        public bool IsActive { get; set; }

        public IProgressiveWheelStateProvider StateProvider { get; set; }
    }
}
