using Slots.Common;
using XLog;
using ZALVETIA.Android.ShareableSlots;

namespace ZALVETIA.Machines.Shared.SharedSlot.Sdk
{
    /// <summary>
    /// The one callback that the native SDK is handed for every subscription (see NativeSdkUtils):
    /// the events of the shared slots' containers arrive through it, their payload as text.
    /// </summary>
    public static class SharedSlotSdkCommunicator
    {
        private static readonly Logger Log = LogManager.Default.GetLogger(nameof(SharedSlotSdkCommunicator));

        /// <summary>
        /// Kept in a static field so the delegate lives as long as native code may call it.
        /// </summary>
        public static readonly NativeEventHandler EventHandler = OnNativeEvent;

        private static void OnNativeEvent(long argument)
        {
            var payload = SharedSdkWrapper.IsArgumentString(argument) ? SharedSdkWrapper.ArgumentToString(argument) : null;
            Log.Info($"SHARED_SDK event {payload}");
        }
    }
}
