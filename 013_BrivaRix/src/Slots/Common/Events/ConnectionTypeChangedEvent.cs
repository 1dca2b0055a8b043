namespace Slots.Common.Events
{
    /// <summary>
    /// The device's network connection changed; its listeners ask for the current one.
    /// </summary>
    public class ConnectionTypeChangedEvent
    {
    }
}
