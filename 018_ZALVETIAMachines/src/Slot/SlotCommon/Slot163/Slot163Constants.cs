namespace ZALVETIA.Machines.Slot.SlotCommon.Slot163
{
    /// <summary>
    /// Constants for slot game 163
    /// </summary>
    public static class Slot163Constants
    {
        /// <summary>
        /// Line count
        /// </summary>
        public const int LineCount = 3;

        /// <summary>
        /// Reel count
        /// </summary>
        public const int ReelCount = 5;

        /// <summary>
        /// Lines count
        /// </summary>
        public const int LinesCount = 40;

        /// <summary>
        /// Regular engine
        /// </summary>
        public const int RegularEngineIndex = 0;

        /// <summary>
        /// Name of the static state, used when an icon is not animating.
        /// </summary>
        public const string StaticStateName = "static";
    }
}
