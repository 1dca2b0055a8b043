namespace ZALVETIA.Machines.Slot.Slot.Slot204
{
    public static class Slot204Constants
    {
        /// <summary>The giant jackpot icons, by tier as the regular ones 23 to 25 (ids invented: no file gives them).</summary>
        public static readonly int[] GiantJackpotIconIds = { 26, 27, 28 };
    }
}
