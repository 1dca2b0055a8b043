/*
 * Wraps a Java `WebViewClient` subclass so that C# code can call its five public methods through
 * JNI, and so that Java can call back into managed overrides of them. Each outgoing call lazily
 * looks up and caches a JNI method ID in a static field. It then packs the arguments into a
 * stack-allocated `JValue` array and invokes the Java method on `Handle`. For incoming calls, each
 * `Get…Handler` method named in a `Register` attribute builds a cached delegate to a static `n_`
 * callback, which finds the managed peer and dispatches to the virtual method. The nested invoker
 * gives managed code a typed view of any Java object implementing the `MRAIDDelegate` interface.
 */
using System;
using Android.Runtime;
using Java.Lang;
using Java.Util.Concurrent;

namespace Com.Vungle.Warren.UI
{
    [Register("com/vungle/warren/ui/VungleWebClient", DoNotGenerateAcw = true)]
    public partial class VungleWebClient : Android.Webkit.WebViewClient
    {
        /// <summary>
        /// Zero until the first read of `class_ref`; `FindClass` fills it through the `ref`
        /// argument, so later reads reuse the stored handle.
        /// </summary>
        internal static IntPtr java_class_handle;

        /// <summary>
        /// Every method ID lookup and every non-virtual call goes through this class handle.
        /// </summary>
        internal static IntPtr class_ref {
            get {
                return JNIEnv.FindClass ("com/vungle/warren/ui/VungleWebClient", ref java_class_handle);
            }
        }

        /// <summary>
        /// Compared with the runtime type in each method to choose between a virtual and a
        /// non-virtual Java call.
        /// </summary>
        protected override IntPtr ThresholdClass {
            get { return class_ref; }
        }

        protected override System.Type ThresholdType {
            get { return typeof (VungleWebClient); }
        }

        /// <summary>
        /// Wraps an existing Java object rather than creating one; `transfer` says whether this
        /// wrapper takes over the given reference.
        /// </summary>
        protected VungleWebClient(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }
      #region public methods

        /// <summary>
        /// Built on the first request and then reused, so every Java-to-managed call of
        /// `notifyPropertiesChange` shares one delegate.
        /// </summary>
        static Delegate cb_notifyPropertiesChange_Z;
#pragma warning disable 0169
        /// <summary>
        /// Reached by name from the third argument of the `Register` attribute on
        /// `NotifyPropertiesChange`, so renaming it breaks the callback hookup.
        /// </summary>
        static Delegate GetNotifyPropertiesChange_ZHandler()
        {
            if (cb_notifyPropertiesChange_Z == null)
                cb_notifyPropertiesChange_Z = JNINativeWrapper.CreateDelegate((Action<IntPtr, IntPtr, bool>) n_NotifyPropertiesChange_Z);
            return cb_notifyPropertiesChange_Z;
        }

        /// <summary>
        /// Entry point for Java; it wraps `native__this` without taking ownership and calls the
        /// virtual method, so a managed subclass override runs.
        /// </summary>
        static void n_NotifyPropertiesChange_Z(IntPtr jnienv, IntPtr native__this, bool skipCmdQueue)
        {
            var __this = GetObject<VungleWebClient>(jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            __this.NotifyPropertiesChange(skipCmdQueue);
        }
#pragma warning restore 0169

        static IntPtr id_notifyPropertiesChange_Z;
                /// <summary>
                /// Notifies the HTML5 creative of property state variable changes.
                /// </summary>
        /// <param name="skipCmdQueue">:  whether the command queue is skipped.</param>
        [Register("notifyPropertiesChange", "(Z)V", "GetNotifyPropertiesChange_ZHandler")]
        public virtual unsafe void NotifyPropertiesChange(bool skipCmdQueue)
        {
            // `IntPtr.Zero` marks an ID not yet looked up; after the first call the cached ID is
            // reused.
            if (id_notifyPropertiesChange_Z == IntPtr.Zero)
                id_notifyPropertiesChange_Z = JNIEnv.GetMethodID(class_ref, "notifyPropertiesChange", "(Z)V");
            // One slot, matching the single boolean in the `(Z)V` signature; the memory is
            // released when the method returns.
            JValue*__args = stackalloc JValue [1];
            __args [0] = new JValue (skipCmdQueue);
            // For an exact `VungleWebClient` the call is virtual and Java picks the
            // implementation. For a managed subclass, a non-virtual call runs the Java class's own
            // body, so a subclass override that calls base does not loop back into itself. This
            // branch looks up the method ID again on every call instead of caching it.
            if (GetType () == ThresholdType)
                JNIEnv.CallVoidMethod  (Handle, id_notifyPropertiesChange_Z, __args);
            else
                JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "notifyPropertiesChange", "(Z)V"), __args);
        }

        /// <summary>
        /// Cached delegate for Java calls to `setAdVisibility`, created once by the handler below.
        /// </summary>
        static Delegate cb_setAdVisibility_Z;
#pragma warning disable 0169
        static Delegate GetSetAdVisibility_ZHandler()
        {
            if (cb_setAdVisibility_Z == null)
                cb_setAdVisibility_Z = JNINativeWrapper.CreateDelegate((Action<IntPtr, IntPtr, bool>) n_SetAdVisibility_Z);
            return cb_setAdVisibility_Z;
        }

        /// <summary>
        /// Wraps the Java receiver without owning it, then calls the virtual `SetAdVisibility` so
        /// managed overrides take effect.
        /// </summary>
        static void n_SetAdVisibility_Z(IntPtr jnienv, IntPtr native__this, bool isViewable)
        {
            var __this = GetObject<VungleWebClient>(jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            __this.SetAdVisibility(isViewable);
        }
#pragma warning restore 0169

        static IntPtr id_setAdVisibility_Z;
        [Register("setAdVisibility", "(Z)V", "GetSetAdVisibility_ZHandler")]
        public virtual unsafe void SetAdVisibility(bool isViewable)
        {
            // Same lazy ID caching as the other methods; only the first call pays for
            // `GetMethodID`.
            if (id_setAdVisibility_Z == IntPtr.Zero)
                id_setAdVisibility_Z = JNIEnv.GetMethodID(class_ref, "setAdVisibility", "(Z)V");
            JValue* __args = stackalloc JValue [1];
            __args [0] = new JValue (isViewable);
            if (GetType () == ThresholdType)
                JNIEnv.CallVoidMethod  (Handle, id_setAdVisibility_Z, __args);
            else
                JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "setAdVisibility", "(Z)V"), __args);
        }

        /// <summary>
        /// One shared delegate for the five-argument `setConsentStatus` callback.
        /// </summary>
        static Delegate cb_setConsentStatus_ZLjava_lang_String_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_;
#pragma warning disable 0169
        static Delegate GetSetConsentStatus_ZLjava_lang_String_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Handler()
        {
            if (cb_setConsentStatus_ZLjava_lang_String_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_ == null)
                cb_setConsentStatus_ZLjava_lang_String_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate((Action<IntPtr, IntPtr, bool, IntPtr, IntPtr, IntPtr, IntPtr>) n_SetConsentStatus_ZLjava_lang_String_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_);
            return cb_setConsentStatus_ZLjava_lang_String_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_;
        }

        /// <summary>
        /// Java passes the four strings as object handles; each is turned into a managed string
        /// without taking ownership before the override is called.
        /// </summary>
        static void n_SetConsentStatus_ZLjava_lang_String_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_(IntPtr jnienv, IntPtr native__this, bool collectedConsent, IntPtr native_title, IntPtr native_message, IntPtr native_accept, IntPtr native_deny)
        {
            var __this = GetObject<VungleWebClient>(jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            string title = JNIEnv.GetString(native_title, JniHandleOwnership.DoNotTransfer);
            string message = JNIEnv.GetString(native_message, JniHandleOwnership.DoNotTransfer);
            string accept = JNIEnv.GetString(native_accept, JniHandleOwnership.DoNotTransfer);
            string deny = JNIEnv.GetString(native_deny, JniHandleOwnership.DoNotTransfer);
            __this.SetConsentStatus(collectedConsent, title, message, accept, deny);
        }
#pragma warning restore 0169

        static IntPtr id_setConsentStatus_ZLjava_lang_String_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_;
                /// <summary>
                /// Informs the ad creative of the user's GDPR consent status.
                /// </summary>
                /// <param name="collectedConsent">A boolean value determining whether or not consent was collected</param>
                /// <param name="title">The title of the consent modal</param>
                /// <param name="message">The message that appears within the consent modal</param>
                /// <param name="accept">The text for the consent button that enables personalized ads</param>
                /// <param name="deny">The text for the consent button that enables contextual ads</param>
        [Register("setConsentStatus", "(ZLjava/lang/String;Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;)V", "GetSetConsentStatus_ZLjava_lang_String_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Handler")]
        public virtual unsafe void SetConsentStatus(bool collectedConsent, string title, string message, string accept, string deny)
        {
            // The signature string must list the boolean and the four `String` parameters in the
            // same order as the packed arguments below.
            if (id_setConsentStatus_ZLjava_lang_String_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_ == IntPtr.Zero)
                id_setConsentStatus_ZLjava_lang_String_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_ = JNIEnv.GetMethodID(class_ref, "setConsentStatus", "(ZLjava/lang/String;Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;)V");
            // Each `NewString` creates a JNI local reference to a new Java string. All four are
            // released in the `finally` block.
            IntPtr native_title = JNIEnv.NewString(title);
            IntPtr native_message = JNIEnv.NewString(message);
            IntPtr native_accept = JNIEnv.NewString(accept);
            IntPtr native_deny=JNIEnv.NewString(deny);
            try {
                // Slot order follows the signature: slot 0 is the boolean and slots 1 to 4 are
                // `title`, `message`, `accept` and `deny`.
                JValue* __args = stackalloc JValue [5];
                __args [0] = new JValue (collectedConsent);
                __args [1] = new JValue(native_title);
                __args [2] = new JValue(native_message);
                __args [3] = new JValue(native_accept);
                __args [4] = new JValue(native_deny);
                // The same virtual or non-virtual choice as in the other methods, keyed on whether
                // this is a managed subclass.
                if (GetType() == ThresholdType)
                    JNIEnv.CallVoidMethod(Handle, id_setConsentStatus_ZLjava_lang_String_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_, __args);
                else
                    JNIEnv.CallNonvirtualVoidMethod(Handle, ThresholdClass, JNIEnv.GetMethodID(ThresholdClass, "setConsentStatus", "(ZLjava/lang/String;Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;)V"), __args);
            } finally {
                // Runs even when the Java call throws, so the four string references never outlive
                // this call.
                JNIEnv.DeleteLocalRef(native_title);
                JNIEnv.DeleteLocalRef(native_message);
                JNIEnv.DeleteLocalRef(native_accept);
                JNIEnv.DeleteLocalRef(native_deny);
            }


        }

        /// <summary>
        /// Cached delegate for Java calls to `setMRAIDDelegate`.
        /// </summary>
        static Delegate cb_setMRAIDDelegate_Lcom_vungle_warren_ui_VungleWebClient_MRAIDDelegate_;
#pragma warning disable 0169
        static Delegate GetSetMRAIDDelegate_Lcom_vungle_warren_ui_VungleWebClient_MRAIDDelegate_Handler()
        {
            if (cb_setMRAIDDelegate_Lcom_vungle_warren_ui_VungleWebClient_MRAIDDelegate_ == null)
                cb_setMRAIDDelegate_Lcom_vungle_warren_ui_VungleWebClient_MRAIDDelegate_ = JNINativeWrapper.CreateDelegate((Action<IntPtr, IntPtr, IntPtr>) n_SetMRAIDDelegate_Lcom_vungle_warren_ui_VungleWebClient_MRAIDDelegate_);
            return cb_setMRAIDDelegate_Lcom_vungle_warren_ui_VungleWebClient_MRAIDDelegate_;
        }

        /// <summary>
        /// Two handles arrive: the receiver and the delegate. `GetObject` maps the second to an
        /// `IMRAIDDelegate` without taking ownership.
        /// </summary>
        static void n_SetMRAIDDelegate_Lcom_vungle_warren_ui_VungleWebClient_MRAIDDelegate_(IntPtr jnienv, IntPtr native__this, IntPtr native_MRAIDDelegate)
        {
            var __this = GetObject<VungleWebClient>(jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            var MRAIDDelegate = GetObject<IMRAIDDelegate>(native_MRAIDDelegate, JniHandleOwnership.DoNotTransfer);
            __this.SetMRAIDDelegate(MRAIDDelegate);
        }
#pragma warning restore 0169

        /// <summary>
        /// Static cache for the `setMRAIDDelegate` method ID, filled on first use.
        /// </summary>
        static IntPtr id_setMRAIDDelegate_Lcom_vungle_warren_ui_VungleWebClient_MRAIDDelegate_;
                /// <summary>
                ///Sets the MRAIDDelagte used by webview to send back information to Vungle. This has to be set before
                ///any MRAID capabilities are used in the webview.
                /// </summary>
        /// <param name="MRAIDDelegate">:  MRAIDDelegate that owns the Webview this instance is attached to.</param>
        [Register("setMRAIDDelegate", "(Lcom/vungle/warren/ui/VungleWebClient$MRAIDDelegate;)V", "GetSetMRAIDDelegate_Lcom_vungle_warren_ui_VungleWebClient_MRAIDDelegate_Handler")]
        public virtual unsafe void SetMRAIDDelegate(VungleWebClient.IMRAIDDelegate MRAIDDelegate)
        {
            if (id_setMRAIDDelegate_Lcom_vungle_warren_ui_VungleWebClient_MRAIDDelegate_ == IntPtr.Zero)
                id_setMRAIDDelegate_Lcom_vungle_warren_ui_VungleWebClient_MRAIDDelegate_ = JNIEnv.GetMethodID(class_ref, "setMRAIDDelegate", "(Lcom/vungle/warren/ui/VungleWebClient$MRAIDDelegate;)V");
            JValue* __args = stackalloc JValue [1];
            // The delegate travels to Java as its object handle inside a single `JValue`.
            __args [0] = new JValue (MRAIDDelegate);
            if (GetType () == ThresholdType)
                JNIEnv.CallVoidMethod  (Handle, id_setMRAIDDelegate_Lcom_vungle_warren_ui_VungleWebClient_MRAIDDelegate_, __args);
            else
                JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "setMRAIDDelegate", "(Lcom/vungle/warren/ui/VungleWebClient$MRAIDDelegate;)V"), __args);
        }

        /// <summary>
        /// Cached delegate for Java calls to `setReady`.
        /// </summary>
        static Delegate cb_setReady_Z;
#pragma warning disable 0169
        static Delegate GetSetReady_ZHandler()
        {
            if (cb_setReady_Z == null)
                cb_setReady_Z = JNINativeWrapper.CreateDelegate((Action<IntPtr, IntPtr, bool>) n_SetReady_Z);
            return cb_setReady_Z;
        }

        /// <summary>
        /// Forwards a Java call of `setReady` to the managed virtual method on the peer of
        /// `native__this`.
        /// </summary>
        static void n_SetReady_Z(IntPtr jnienv, IntPtr native__this, bool ready)
        {
            var __this = GetObject<VungleWebClient>(jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            __this.SetReady(ready);
        }
#pragma warning restore 0169

        static IntPtr id_setReady_Z;
                /// <summary>
                /// Tells the webview whether or not it is possile to make MRAID controller calls.
                /// </summary>
        /// <param name="ready">:  whether the JS MRAID controller should allow any controller calls.</param>
        [Register("setReady", "(Z)V", "GetSetReady_ZHandler")]
        public virtual unsafe void SetReady(bool ready)
        {
            // Looks up the `(Z)V` method once and keeps the ID in `id_setReady_Z` for later calls.
            if (id_setReady_Z == IntPtr.Zero)
                id_setReady_Z = JNIEnv.GetMethodID(class_ref, "setReady", "(Z)V");
            JValue* __args = stackalloc JValue [1];
            __args [0] = new JValue(ready);
            // A virtual call for the exact type and a non-virtual call for managed subclasses, as
            // in the other methods.
            if (GetType () == ThresholdType)
                JNIEnv.CallVoidMethod (Handle, id_setReady_Z, __args);
            else
                JNIEnv.CallNonvirtualVoidMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "setReady", "(Z)V"), __args);
        }

        #endregion

        [Register ("com/vungle/warren/ui/VungleWebClient$MRAIDDelegate", DoNotGenerateAcw=true)]
        internal class IMRAIDDelegateInvoker : global::Java.Lang.Object, IMRAIDDelegate {
            /// <summary>
            /// A global reference to this object's concrete Java class, held per instance and
            /// released in `Dispose`. It differs from the static `java_class_ref`, which names the
            /// interface.
            /// </summary>
            IntPtr class_ref;

            protected override IntPtr ThresholdClass {
                get { return class_ref; }
            }

            protected override global::System.Type ThresholdType {
                get { return typeof (IMRAIDDelegateInvoker); }
            }

            /// <summary>
            /// Hides the base `GetObject` so lookups through this type return the interface type.
            /// </summary>
            public static new IMRAIDDelegate GetObject (IntPtr handle, JniHandleOwnership transfer)
            {
                return global::Java.Lang.Object.GetObject<IMRAIDDelegate> (handle, transfer);
            }

            /// <summary>
            /// Runs before the base constructor stores the handle. A handle whose class does not
            /// implement the interface is rejected with an `InvalidCastException` naming its actual
            /// class.
            /// </summary>
            static IntPtr Validate (IntPtr handle)
            {
                if (!JNIEnv.IsInstanceOf (handle, java_class_ref))
                    throw new InvalidCastException (string.Format ("Unable to convert instance of type '{0}' to type '{1}'.",
                                JNIEnv.GetClassNameFromInstance (handle), "com.vungle.warren.ui.VungleWebClient.MRAIDDelegate"));
                return handle;
            }

            /// <summary>
            /// Zeroing `class_ref` after the delete means a second `Dispose` skips the delete
            /// instead of freeing the reference twice.
            /// </summary>
            protected override void Dispose (bool disposing)
            {
                if (this.class_ref != IntPtr.Zero)
                    JNIEnv.DeleteGlobalRef (this.class_ref);
                this.class_ref = IntPtr.Zero;
                base.Dispose (disposing);
            }

            /// <summary>
            /// `Validate` runs inside the base-constructor argument, so no wrapper is built around
            /// an unsuitable handle.
            /// </summary>
            public IMRAIDDelegateInvoker (IntPtr handle, JniHandleOwnership transfer) : base (Validate (handle), transfer)
            {
                // `GetObjectClass` returns a local reference, which would stop being valid once
                // the current JNI frame ends. It is promoted to a global reference and the local
                // one is freed at once.
                IntPtr local_ref = JNIEnv.GetObjectClass (((global::Java.Lang.Object) this).Handle);
                this.class_ref = JNIEnv.NewGlobalRef (local_ref);
                JNIEnv.DeleteLocalRef (local_ref);
            }

            /// <summary>
            /// Resolved once when the type is first used; `Validate` checks every incoming handle
            /// against this interface class.
            /// </summary>
            static IntPtr java_class_ref = JNIEnv.FindClass ("com/vungle/warren/ui/VungleWebClient$MRAIDDelegate");
        }
    }
}
