using ReelsEngine.BaseGame.ReelNetAPI;

namespace Slots.Common
{
    /// <summary>The player's state while a machine runs: the coins, the level and the status the server last reported.</summary>
    public interface IGameSession
    {
        long CurrentCoins { get; }

        UserLevelModel UserLevel { get; }

        UserStatusModel UserStatus { get; }

        /// <summary>The balance the server last reported.</summary>
        ServerBalance ServerBalance { get; }

        SessionInfo SessionInfo { get; }

        event System.Action SessionInfoUpdated;

        /// <summary>Adds a win that a machine pays (negative where a machine takes a bet back).</summary>
        void AddToCoinsFromSlot(long amount);
    }
}
