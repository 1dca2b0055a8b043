/*
 * Supplies the device identifiers that go into authentication requests. The constructor makes sure
 * UserSettings holds a GUID, creating one if needed, so GetUdid's last fallback has a value.
 * GetUdid tries the hardware serial, then the Android secure ID, then that GUID. It prefixes a
 * one-character marker showing which source was used and caches the result for the life of the
 * instance. GetNativeUdid reads the secure ID again on every call and applies no filtering.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Provider;
using Slots.Common;
using Slots.Common.API.Model.UserService;
using Slots.Common.API;
using System;
using XLog;
using Slots.Common.DeviceInfo;

namespace BrivaRix.Android
{
    public class AndroidIdService : IIdService
    {
        private static readonly Logger Log = LogManager.Default.GetLogger(typeof(AndroidIdService).Name);
        private readonly ILantavexDeviceInfo _deviceInfo;
        private readonly UserSettings _userSettings;
        private readonly Context _context;

        private const string BLACK_LIST_SERIAL_NUMBER = "0123456789abcdef";
        private const string BLACK_LIST_ANDRID_ID = "9774d56d682e549c";

        /// <summary>
        /// The prefixes that tell the sources apart: "1" for the serial, "2" for the Android id,
        /// "3" for the generated GUID.
        /// </summary>
        private string SERIAL_NO = "1";
        private string ANDROID_ID = "2";
        private string GENERATED_ID = "3";

        public AndroidIdService(ILantavexDeviceInfo deviceInfo, UserSettings userSettings, Context context)
        {
            _deviceInfo = deviceInfo;
            _userSettings = userSettings;
            _context = context;

            if (_userSettings.Guid == null)
            {
                _userSettings.Guid = Guid.NewGuid().ToString();
            }
        }

        public void InitializeAuthRequest(InstallationTrackingParametersRequestPart request)
        {
            request.macAddress = _deviceInfo.MacAddress;
            request.udid = GetUdid();
            request.guid = _userSettings.Guid;
            request.androidId = GetNativeUdid();

            // When no advertising id is available, advertiserId is left untouched rather than set
            // to null.
            var advertisingId = _deviceInfo.GetAdvertisingId();
            if (advertisingId != null)
            {
                request.advertiserId = advertisingId;
            }
        }

        private string _udid;

        public string GetUdid()
        {
            // The id is computed once. Later changes to the serial, the settings or the GUID do
            // not affect the cached value.
            if (_udid == null)
            {
                var AndroidId = Settings.Secure.GetString(_context.ContentResolver, Settings.Secure.AndroidId);
                var serial = Build.Serial;

                // Example: the 10-character serial "ABCDEFGHIJ", which is not the blacklisted
                // value, gives "1ABCDEFGHIJ". A 9-character serial falls through to the Android id
                // check. The serial is compared lower-cased, while the Android id is compared
                // exactly.
                if (serial != null && serial.Length >= 10 && serial.ToLower() != BLACK_LIST_SERIAL_NUMBER)
                {
                    _udid = $"{SERIAL_NO}{serial}";
                }
                else if (AndroidId != null && AndroidId.Length >= 10 && AndroidId != BLACK_LIST_ANDRID_ID)
                {
                    _udid = $"{ANDROID_ID}{AndroidId}";
                }
                else
                {
                    _udid = $"{GENERATED_ID}{_userSettings.Guid}";
                }
            }

            return _udid;
        }

        public string GetNativeUdid()
        {
            var AndroidId = Settings.Secure.GetString(_context.ContentResolver, Settings.Secure.AndroidId);
            return AndroidId;
        }
    }
}
