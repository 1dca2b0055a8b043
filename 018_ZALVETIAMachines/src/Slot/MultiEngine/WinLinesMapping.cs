namespace ZALVETIA.Machines.Slot.MultiEngine
{
    /// <summary>
    /// The win lines of the whole view that an engine of a multi-engine slot shows: the lines from
    /// <see cref="FirstLine"/> to <see cref="LastLine"/>, both included. <see cref="Wrong"/>: none.
    /// </summary>
    public class WinLinesMapping
    {
        /// <summary>An engine that shows no win line (a re-spin's cell, an animation engine).</summary>
        public static readonly WinLinesMapping Wrong = new WinLinesMapping(-1, -1);

        public WinLinesMapping(int firstLine, int lastLine)
        {
            FirstLine = firstLine;
            LastLine = lastLine;
        }

        public int FirstLine { get; }

        public int LastLine { get; }
    }
}
