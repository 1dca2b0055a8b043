namespace ZALVETIA.Machines.Slot.Slot.Slot355.Configs
{
    /// <summary>
    /// A machine's grid and engines as the 355 family reads them: its reels and rows, its animation
    /// engine and its regular engines.
    /// </summary>
    public interface ISlot355ParamsConfig
    {
        int LineCount { get; }
        int ReelCount { get; }
        int AnimEngineIndex { get; }
        int[] RegularEnginesIndexes { get; }
        int RegularEngineCount { get; }
        int IconIdColorToDimOffset { get; }
    }
}
