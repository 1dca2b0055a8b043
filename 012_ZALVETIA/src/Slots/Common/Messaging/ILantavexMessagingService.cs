namespace Slots.Common.Messaging
{
    /// <summary>
    /// The lobby's messaging service, which the rewarded video manager is handed; no file calls a member of it
    /// (LantavexMessagingService connects the player's queue).
    /// </summary>
    public interface ILantavexMessagingService
    {
    }
}
