using Slots.Common.Authentication;

namespace Slots.Common.Friends
{
    /// <summary>
    /// A user who is the user's friend in the game.
    /// </summary>
    public interface IGameFriend : IUser
    {
    }
}
