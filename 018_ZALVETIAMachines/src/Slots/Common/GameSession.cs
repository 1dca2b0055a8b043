using System;
using ReelsEngine.BaseGame.ReelNetAPI;
using ZALVETIA.Machines;

namespace Slots.Common
{
    /// <summary>
    /// The player's session: the coins shown while spinning, and the level and status that each start, spin or
    /// collect answer brings; a footer hears of a new level through <see cref="LevelChanged"/>.
    /// </summary>
    public class GameSession : IGameSession
    {
        public long CurrentCoins { get; private set; }

        public UserLevelModel UserLevel { get; private set; }

        public UserStatusModel UserStatus { get; private set; }

        public int CurrentLevel => UserLevel?.Level ?? 0;

        public event Action<int> LevelChanged;

        public ServerBalance ServerBalance { get; } = new ServerBalance();

        /// <summary>
        /// The experience multiplier of the last spin's answer, as an older video slot tells its host (1 before any).
        /// </summary>
        public double XpMultiplierValue { get; set; } = 1;

        /// <summary>The host's experience bar, which a machine's spins feed.</summary>
        public IExperienceController ExperienceController { get; set; }

        /// <summary>The signed-in user's session; <see cref="SessionInfoUpdated"/> tells of each new one.</summary>
        public SessionInfo SessionInfo
        {
            get => _sessionInfo;
            set
            {
                _sessionInfo = value;
                SessionInfoUpdated?.Invoke();
            }
        }

        public event Action SessionInfoUpdated;

        /// <summary>The signed-in user as the games show them (MiniGame7 seats the player by their first name).</summary>
        public UserInfo UserInfo { get; set; } = new UserInfo();

        private SessionInfo _sessionInfo;

        /// <summary>Takes the server's level and status (either may be absent from an answer) and the balance in them.</summary>
        public void UpdateData(UserLevelModel userLevel, UserStatusModel userStatus)
        {
            if (userStatus != null)
            {
                UserStatus = userStatus;
                CurrentCoins = (long)userStatus.BalanceInCoins;
                ServerBalance.Update(CurrentCoins);
            }
            if (userLevel == null)
            {
                return;
            }
            var previousLevel = CurrentLevel;
            UserLevel = userLevel;
            if (userLevel.Level != previousLevel)
            {
                LevelChanged?.Invoke(userLevel.Level);
            }
        }

        public void AddToCoinsFromSlot(long amount)
        {
            CurrentCoins += amount;
            if (UserStatus != null)
            {
                UserStatus.BalanceInCoins = CurrentCoins;
            }
        }
    }
}
