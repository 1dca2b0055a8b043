namespace Slots.Common.Friends
{
    /// <summary>
    /// Where a friend comes from.
    /// </summary>
    public enum FriendType
    {
        All,
        Facebook,
        Lantavex
    }
}
