namespace Slots.Common
{
    /// <summary>
    /// Called by the shared slot SDK when an event a container subscribed to is dispatched, with the
    /// event's payload (JSON text).
    /// </summary>
    public delegate void SharedSlotEventHandler(string payload);
}
