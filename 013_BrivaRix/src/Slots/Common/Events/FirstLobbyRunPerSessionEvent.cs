namespace Slots.Common.Events
{
    /// <summary>
    /// The lobby is shown for the first time in this session.
    /// </summary>
    public class FirstLobbyRunPerSessionEvent
    {
    }
}
