namespace ZALVETIA.Machines.Shared.Slot.Config
{
    /// <summary>
    /// A machine's reel grid as its custom config gives it (the "ParamsConfig" part): reels, lines, and the index of the
    /// engine that plays the regular spins; missing values read as 0.
    /// </summary>
    public class DefaultParamsConfig
    {
        public int LineCount { get; set; }

        public int ReelCount { get; set; }

        public int RegularEngineIndex { get; set; }
    }
}
