/*
 * Wraps a Java activity class so managed code can refer to it, construct it or subclass it, and
 * exposes two string constants from that Java class. The class reference, the two threshold
 * properties and the constructor all rely on the cached class handle and the cached constructor
 * ID.
 */
using System;
using Android.OS;
using Android.Runtime;

namespace Com.Vungle.Warren.UI
{
    [Register("com/vungle/warren/ui/VungleWebViewActivity", DoNotGenerateAcw = true)]
    public class VungleWebViewActivity : Android.App.Activity
    {
        /// <summary>
        /// Hides the inherited field of the same name so this type caches its own Java class
        /// reference, which class_ref fills on first access.
        /// </summary>
        internal new static IntPtr java_class_handle;
        internal static IntPtr class_ref {
            get {
                return JNIEnv.FindClass("com/vungle/warren/ui/VungleWebViewActivity", ref java_class_handle);
            }
        }

        protected override IntPtr ThresholdClass {
            get { 
                return class_ref; 
                }
        }

        protected override System.Type ThresholdType {
            get { 
                return typeof (VungleWebViewActivity);
                }
        }

        protected VungleWebViewActivity(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) {}

        [Register(".ctor", "()V", "")]
        public unsafe VungleWebViewActivity() : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
        {
            if (Handle != IntPtr.Zero)
                return;

            // A managed subclass needs a Java peer of its own type, so it is created from the
            // runtime type and not from this class's constructor ID.
            if (GetType () != typeof (VungleWebViewActivity)) {
                SetHandle (
                    Android.Runtime.JNIEnv.StartCreateInstance (GetType (), "()V"),
                    JniHandleOwnership.TransferLocalRef);
                Android.Runtime.JNIEnv.FinishCreateInstance (Handle, "()V");
                return;
            }

            if (id_ctor == IntPtr.Zero)
                id_ctor = JNIEnv.GetMethodID (class_ref, "<init>", "()V");
            SetHandle (JNIEnv.StartCreateInstance (class_ref, id_ctor), JniHandleOwnership.TransferLocalRef);
            JNIEnv.FinishCreateInstance (Handle, class_ref, id_ctor);
        }

        static IntPtr id_ctor;

        [Register ("INTENT_URL")]
        public const string IntentUrl = "intent_url";

        [Register ("TAG")]
        public const string Tag = @"VungleWebViewActivity";
    }
}
