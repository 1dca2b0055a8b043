namespace Evtero.Events
{
    /// <summary>
    /// Raised when the text cursor moves.
    /// </summary>
    public class CursorEvent : Event
    {
        public readonly int Position;
        
        /// <summary>
        /// Cursor position in characters
        /// </summary>
        public CursorEvent(int position)
        {
            Position = position;
        }
    }
}
