namespace Slots.Common
{
    /// <summary>
    /// The signed-in user's session as the server gave it: the user's id in its database.
    /// </summary>
    public class SessionInfo
    {
        public long userDbId;
    }
}
