/*
 * Public logging surface implemented by CampaignMetrics; retention-day logging is internal and not
 * part of it, so callers cannot trigger it.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using CampaignMetrics.Models;

namespace CampaignMetrics
{
    public interface ICampaignMetrics
    {
        Task LogFacebookConnectAsync();
        Task LogLevelUpAsync(LevelUp levelUp);
        Task LogFirstTimeDepositAsync(FirstTimeDeposit firstTimeDeposit);
        Task LogUnlockAchievementAsync(UnlockAchievement unlockAchievement);
        Task LogCustomEventAsync(string eventName, Dictionary<string, object> eventParameters);
    }
}
