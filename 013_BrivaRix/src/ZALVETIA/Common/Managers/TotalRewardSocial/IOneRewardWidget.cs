using System;
using System.Threading.Tasks;
using Slots.Common.Managers.TotalRewardSocial;

namespace ZALVETIA.Common.Managers.TotalRewardSocial
{
    /// <summary>
    /// The player's loyalty status as the rewards widget last read it.
    /// </summary>
    public class DralevoStatus
    {
        public bool Enabled { get; set; }

        public DralevoStatusType Status { get; set; }

        public long StatusPoints { get; set; }

        public string TrAccountId { get; set; }

        public bool TrEnabled { get; set; }

        public long LevelUpStatusPoints { get; set; }
    }

    /// <summary>
    /// The loyalty rewards widget: the player's status, what a purchase earns, and its popup.
    /// </summary>
    public interface IOneRewardWidget
    {
        event Action StatusChanged;

        event Action DataUpdated;

        event Action PopupClosed;

        /// <summary>
        /// Ends with the player's status, or null when the widget could not read it.
        /// </summary>
        Task<DralevoStatus> InitializeAsync(string trUrl, string appKey, string userId, string sessionId, string currency);

        DralevoStatus CurrentStatus { get; }

        int GetStatusPointsForAmount(double amount);

        int GetRewardCreditsForAmount(double amount);

        void OpenPopup(string deepLink = null);

        void RefreshData();
    }
}
