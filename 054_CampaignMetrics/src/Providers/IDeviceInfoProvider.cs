/*
 * Device details added to every event's common parameters.
 */
namespace CampaignMetrics.Providers
{
    public interface IDeviceInfoProvider
    {
        string GetName();
        string GetOsName();
        string GetOsVersion();
    }
}
