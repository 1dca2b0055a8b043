using System.Collections.Generic;
using Slots.Common.Config;
using Slots.Common.DeviceInfo;

namespace Slots.Common.AdExchange
{
    /// <summary>
    /// Base of the platforms' ad-exchange services: initialized once the program's services stand, told of the
    /// purchases and events; each runs only where the client's settings enable it.
    /// </summary>
    public abstract class PerionServiceBase
    {
        protected readonly GlobalClientSettings _globalClientSettings;

        protected PerionServiceBase(IKeyValueStorage keyValueStorage, IDeviceInfo deviceInfo, UserSettings userSettings,
            DynamicConfig dynamicConfig, GlobalClientSettings globalClientSettings)
        {
            _globalClientSettings = globalClientSettings;
        }

        public abstract void Initialize();

        public abstract void ReportInAppPurchaseWithCurrency(string currencyType, double amount, string productId, string title, string itemDescription);

        public abstract void LogEvent(string eventName, Dictionary<string, string> parameters);
    }
}
