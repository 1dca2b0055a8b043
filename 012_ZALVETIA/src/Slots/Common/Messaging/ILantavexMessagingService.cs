namespace Slots.Common.Messaging
{
    /// <summary>
    /// The lobby's messaging service, which the rewarded video manager is handed; no file calls a member of it, and
    /// the program starts no messaging client, so nothing implements it yet.
    /// </summary>
    public interface ILantavexMessagingService
    {
    }
}
