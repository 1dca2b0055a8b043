using ReelsEngine.BaseGame.ReelNetAPI;

namespace Slots.Common.API.Model.Machine
{
    /// <summary>
    /// The server's answer when a slot market item is collected: the item won, what it pays (coins, a bonus, free
    /// spins: the bonus game's id, the free spins' count), the gems left, and the player's level and status after it.
    /// </summary>
    public class CollectResponse
    {
        public int itemId;
        public double collectWin;
        public bool bonusWin;
        public bool freeSpinsWin;
        public int bonusGameId;
        public int freeSpinsCount;
        public int gemsCount;
        public UserLevelModel userLevel;
        public UserStatusModel userStatus;
    }
}
