namespace Slots.Common.Events
{
    /// <summary>
    /// The game went to the background (its activity paused).
    /// </summary>
    public class GamePausedEvent
    {
    }

    /// <summary>
    /// The game came back to the foreground.
    /// </summary>
    public class GameResumedEvent
    {
    }
}
