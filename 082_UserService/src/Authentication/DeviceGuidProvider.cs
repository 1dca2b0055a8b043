/*
 * Returns a device GUID string that stays the same across runs by keeping it in persistent storage
 * under the key taken from UserServiceConfig. It tries to restore the GUID first; when that throws
 * or finds nothing, it generates a new GUID, logs it and stores it.
 */
using System;
using ClientLibraries.Common.Logger;
using ClientLibraries.Common.PersistentStorage;

namespace UserService.Authentication
{
    public class DeviceGuidProvider : IDeviceGuidProvider
    {
        private readonly IPersistentStorage _persistentStorage;
        private readonly UserServiceConfig _userServiceConfig;
        private readonly ILogger _logger;

        public DeviceGuidProvider(IPersistentStorage persistentStorage, UserServiceConfig userServiceConfig, ILogger logger)
        {
            _persistentStorage = persistentStorage;
            _userServiceConfig = userServiceConfig;
            _logger = logger;
        }

        public string GetDeviceGuid()
        {
            DeviceGuid deviceGuid = null;

            try
            {
                _persistentStorage.RestoreData(_userServiceConfig.DeviceGuidPersistentStorageKey, out deviceGuid);
            }
            catch (Exception e)
            {
                _logger.Log(LogLevel.Error, $"IPersistentStorage.RestoreData() failed trying to restore data from file '{_userServiceConfig.DeviceGuidPersistentStorageKey}'. Error: {e.Message}");
            }

            // Storage errors never reach the caller. If the restore fails, a fresh GUID is made,
            // and if storing that GUID fails it is still returned, so the next call generates a
            // different one.
            if (deviceGuid == null)
            {
                // Guid.ToString() gives the 36-character hyphenated form.
                deviceGuid = new DeviceGuid(Guid.NewGuid().ToString());
                _logger.Log(LogLevel.Info, $"New device guid generated {deviceGuid.Value}");

                try
                {
                    _persistentStorage.StoreData(_userServiceConfig.DeviceGuidPersistentStorageKey, deviceGuid);
                }
                catch (Exception e)
                {
                    _logger.Log(LogLevel.Error, $"IPersistentStorage.StoreData() failed trying to store data to file '{_userServiceConfig.DeviceGuidPersistentStorageKey}'. Error: {e.Message}");
                }
            }

            return deviceGuid.Value;
        }
    }
}
