namespace ZALVETIA.Machines.Slot.Components.Praise
{
    /// <summary>
    /// The praise's events.
    /// </summary>
    public static class PraiseEvents
    {
        /// <summary>
        /// Asks for the praise (the audience's applause) to play; its sender waits on it until the praise has played.
        /// </summary>
        public class ShowPraiseEvent : AwaitEvent
        {
        }
    }
}
