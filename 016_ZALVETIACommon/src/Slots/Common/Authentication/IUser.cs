namespace Slots.Common.Authentication
{
    /// <summary>
    /// Another user of the game, as lists of users (invites, friends) show them.
    /// </summary>
    public interface IUser
    {
    }
}
