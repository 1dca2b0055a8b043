/*
 * Wraps a DeviceInfoProvider and passes each call through unchanged, except GetAndroidId.
 * GetAndroidId returns an Android id given through SetAndroidId whenever one is set.
 */
using ZALVETIA.Common.UserInterface;
using UserService.Android;
using UserService.Authentication;
using UserService.Authentication.Android;

namespace BrivaRix.Android
{
    public class AutomationDeviceInfoProvider : IAndroidDeviceInfoProvider, IDeviceInfoProvider, IAutomationAndroidIdSetter
    {
        private readonly DeviceInfoProvider _provider;
        /// <summary>
        /// Null until SetAndroidId is called. While null, the wrapped provider supplies the id.
        /// </summary>
        private string _androidId;

        public AutomationDeviceInfoProvider(DeviceInfoProvider provider)
        {
            _provider = provider;
        }

        public string GetManufacturer()
        {
            return _provider.GetManufacturer();
        }

        public string GetModel()
        {
            return _provider.GetModel();
        }

        public string GetName()
        {
            return _provider.GetName();
        }

        public string GetOsName()
        {
            return _provider.GetOsName();
        }

        public string GetOsVersion()
        {
            return _provider.GetOsVersion();
        }

        public string GetCarrier()
        {
            return _provider.GetCarrier();
        }

        public string GetOpenUdid()
        {
            return _provider.GetOpenUdid();
        }

        public bool IsWifiNetwork()
        {
            return _provider.IsWifiNetwork();
        }

        /// <summary>
        /// Once set, the override wins. SetAndroidId(null) restores the wrapped provider's value.
        /// </summary>
        public string GetAndroidId()
        {
            if (_androidId != null)
            {
                return _androidId;
            }

            return _provider.GetAndroidId();
        }

        public void SetAndroidId(string androidId)
        {
            _androidId = androidId;
        }
    }
}
