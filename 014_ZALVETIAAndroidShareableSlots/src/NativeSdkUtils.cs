/*
 * Converts a managed value into an opaque native argument handle for the shared SDK by switching
 * on its runtime type; ShareableNativeSdk.NativeExecuteFunction maps every argument through here
 * before the native call.
 */
using System;
using Slots.Common;
using ZALVETIA.Machines.Shared.SharedSlot.Sdk;

namespace ZALVETIA.Android.ShareableSlots
{
    public static class NativeSdkUtils
    {
        public static IntPtr ObjectToNativeArg(object value)
        {
            switch (value)
            {
                // An int is widened to double, so both numeric cases reach the same
                // NumberToArgument call. Null or any other type, such as float or long, falls to
                // the default branch and throws.
                case int intValue:
                    return SharedSdkWrapper.NumberToArgument(intValue);
                case double doubleValue:
                    return SharedSdkWrapper.NumberToArgument(doubleValue);
                case bool boolValue:
                    return SharedSdkWrapper.BoolToArgument(boolValue);
                case string stringValue:
                    return SharedSdkWrapper.StringToArgument(stringValue);
                // Any SharedSlotEventHandler instance maps to the one static
                // SharedSlotSdkCommunicator.EventHandler callback; the instance passed in is not
                // forwarded.
                case SharedSlotEventHandler _:
                    return SharedSdkWrapper.CallbackToArgument(SharedSlotSdkCommunicator.EventHandler);
                default:
                    throw new NotSupportedException("Argument type is not supported.");
            }
        }
    }
}
