namespace Evtero.Events
{
    public enum SoftInputState
    {
        /// <summary>
        /// Input is approved
        /// </summary>
        Done = 0,

        /// <summary>
        /// Input was cancelled
        /// </summary>
        Cancel = 1,

        /// <summary>
        /// Go to next line
        /// </summary>
        NextLine = 2,

        /// <summary>
        /// Go to previous line
        /// </summary>
        PreviousLine = 3,
        // The names the V2 text editors use.
        Finish = Done,
        Hide = Cancel,
        Forward = NextLine,
        Back = PreviousLine,
        // The names the V3 text editors use; Show is the approved input that closes the
        // keyboard's editing step.
        Show = Done,
        Down = NextLine,
        Up = PreviousLine,
    }
}
