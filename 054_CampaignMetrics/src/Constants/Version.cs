/*
 * SDK version reported as the sdk_version parameter on every event.
 */
namespace CampaignMetrics.Constants
{
    public static class Version
    {
        public const string Value = "1.0.0";
    }
}
