namespace ZALVETIA.Machines.Slot.MultiEngine
{
    /// <summary>
    /// The win lines of the whole view that an engine of a multi-engine slot shows: a count of lines from
    /// <see cref="FirstLine"/> (the slots' params give an engine its first line and its count: 41 and 40 for lines 41 to
    /// 80), to <see cref="LastLine"/>, both included. <see cref="Wrong"/>: none.
    /// </summary>
    public class WinLinesMapping
    {
        /// <summary>An engine that shows no win line (a re-spin's cell, an animation engine).</summary>
        public static readonly WinLinesMapping Wrong = new WinLinesMapping(-1, -1);

        public WinLinesMapping(int firstLine, int linesCount)
        {
            FirstLine = firstLine;
            LastLine = firstLine + linesCount - 1;
        }

        public int FirstLine { get; }

        public int LastLine { get; }
    }
}
