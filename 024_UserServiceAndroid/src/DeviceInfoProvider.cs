using System;
using Android.App;
using Android.Net;
using Android.OS;
using Android.Provider;
using Android.Telephony;
using UserService.Authentication;
using UserService.Authentication.Android;

namespace UserService.Android
{
    /// <summary>
    /// Provides device information specific to Android devices.
    /// </summary>
    public class DeviceInfoProvider : IAndroidDeviceInfoProvider
    {
        /// <summary>
        /// Gets the Android ID of the device.
        /// </summary>
        /// <returns>The Android ID as a string.</returns>
        public string GetAndroidId()
        {
            // From Android 8 on, this value differs for each app signing key and user, so it does
            // not match across apps.
            return Settings.Secure.GetString(
                Application.Context.ContentResolver, Settings.Secure.AndroidId);
        }

        /// <summary>
        /// Gets the manufacturer of the device.
        /// </summary>
        /// <returns>The manufacturer as a string.</returns>
        public string GetManufacturer()
        {
            return Build.Manufacturer;
        }

        /// <summary>
        /// Gets the model of the device.
        /// </summary>
        /// <returns>The model as a string.</returns>
        public string GetModel()
        {
            var model = Build.Model;
            var manufacturer = Build.Manufacturer;
            if (model.Length > manufacturer.Length
                && !char.IsLetterOrDigit(model[manufacturer.Length])
                && model.StartsWith(manufacturer, StringComparison.OrdinalIgnoreCase))
            {
                // The manufacturer prefix and one separator character after it are removed. For
                // example, "Quavilor" with "quavilor SM-G991B" gives "SM-G991B". The comparison
                // ignores case.
                model = model.Substring(manufacturer.Length + 1);
            }

            return model;
        }

        /// <summary>
        /// Gets the name of the device.
        /// </summary>
        /// <returns>The device name as a string.</returns>
        public string GetName()
        {
            string deviceName = null;
            deviceName = Settings.Global.GetString(Application.Context.ContentResolver, Settings.Global.DeviceName);

            // The name is looked up in this order: the global device name, then the secure
            // Bluetooth name, then the system Bluetooth name. If all three are empty, the result
            // is null or empty.
            if (string.IsNullOrEmpty(deviceName))
            {
                deviceName = Settings.Secure.GetString(Application.Context.ContentResolver, "bluetooth_name");
                if (string.IsNullOrEmpty(deviceName))
                {
                    deviceName = Settings.System.GetString(Application.Context.ContentResolver, "bluetooth_name");
                }
            }

            return deviceName;
        }

        /// <summary>
        /// Gets the OS name of the device.
        /// </summary>
        /// <returns>The OS name as a string.</returns>
        public string GetOsName()
        {
            return "Android";
        }

        /// <summary>
        /// Gets the OS version of the device.
        /// </summary>
        /// <returns>The OS version as a string.</returns>
        public string GetOsVersion()
        {
            return Build.VERSION.Release;
        }

        /// <summary>
        /// Gets the carrier name of the device.
        /// </summary>
        /// <returns>The carrier name as a string.</returns>
        public string GetCarrier()
        {
            var manager = (TelephonyManager)Application.Context.GetSystemService(global::Android.Content.Context.TelephonyService);
            // This is empty when the device is not registered on a mobile network, for example
            // with no SIM.
            return manager.NetworkOperatorName;
        }

        /// <summary>
        /// Gets the OpenUDID of the device, if available.
        /// </summary>
        /// <returns>The OpenUDID as a string, or null if not available.</returns>
        public string GetOpenUdid()
        {
            // This always returns null on Android.
            return null;
        }

        /// <summary>
        /// Determines if the device is connected to a Wi-Fi network.
        /// </summary>
        /// <returns>True if connected to Wi-Fi, otherwise false.</returns>
        public bool IsWifiNetwork()
        {
            var cm = (ConnectivityManager)Application.Context.GetSystemService(global::Android.Content.Context.ConnectivityService);
            // An unmetered connection is reported as Wi-Fi. A metered hotspot gives false, and an
            // unmetered Ethernet link gives true.
            return !cm.IsActiveNetworkMetered;
        }
    }
}
