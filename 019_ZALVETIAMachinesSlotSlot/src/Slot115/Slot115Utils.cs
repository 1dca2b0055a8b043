namespace ZALVETIA.Machines.Slot.Slot.Slot115
{
    /// <summary>
    /// Machine 115's icon ids as its icon model knows them, which 128's fast cash lines use too: the rule
    /// is 128's icon enumerator's (an id above 11, but for the cash icon 20, is drawn as 11), as no file
    /// of 115 shows its own.
    /// </summary>
    internal static class Slot115Utils
    {
        public static int CorrectIconId(int iconIndex)
        {
            return iconIndex > 11 && iconIndex != 20 ? 11 : iconIndex;
        }
    }
}
