namespace Slots.Common.DeepLinks
{
    /// <summary>
    /// Whether a link was raised inside the running game (a notification shown in the foreground)
    /// or reached it from outside.
    /// </summary>
    public enum LinkType
    {
        Internal,
        External
    }
}
