/*
 * Game-side values for common parameters; GetCurrentTimeAsync also supplies the clock for
 * retention-day counting.
 */
using System;
using System.Threading.Tasks;

namespace CampaignMetrics.Providers
{
    public interface IGameInfoProvider
    {
        string GetUserId();
        string GetSessionId();
        string GetGameClientVersion();
        Task<DateTime> GetCurrentTimeAsync();
    }
}
