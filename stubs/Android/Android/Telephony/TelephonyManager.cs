// Stand-in for Android.Telephony.TelephonyManager of a device with no SIM.
using Android.Runtime;

namespace Android.Telephony
{
    [Register("android/telephony/TelephonyManager", DoNotGenerateAcw = true)]
    public class TelephonyManager : Java.Lang.Object
    {
        internal static readonly TelephonyManager Device = new TelephonyManager();
        /// <summary>Empty, as on a device that is not registered on a mobile network.</summary>
        public string NetworkOperatorName => "";
        public string NetworkOperator => "";
        /// <summary>No phone radio.</summary>
        public PhoneType PhoneType => PhoneType.None;
    }

    public enum PhoneType
    {
        None = 0,
        Gsm = 1,
        Cdma = 2,
        Sip = 3,
    }
}
