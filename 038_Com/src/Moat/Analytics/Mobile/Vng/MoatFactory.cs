/*
 * Connects managed code to a Java tracker factory through JNI, in both directions. Managed callers
 * reach the Java side through the static Create call or through MoatFactoryInvoker, which looks up
 * Java method IDs on first use, caches them in static fields and calls them on the wrapped handle.
 * Java calls into managed subclasses through cached delegates that the Register attributes name as
 * connectors. Each of those static n_ methods turns raw JNI handles into managed objects, calls
 * the abstract method and hands the result back as a new local reference. The two
 * CreateWebAdTracker overloads differ only in their JNI signatures, so each direction keeps a
 * separate handler and method ID for each one.
 */
using System;
using System.Collections.Generic;
using Android.Runtime;

namespace Com.Moat.Analytics.Mobile.Vng
{
    // Metadata.xml XPath class reference: path="/api/package[@name='com.moat.analytics.mobile.vng']/class[@name='MoatFactory']"
    [Register("com/moat/analytics/mobile/vng/MoatFactory", DoNotGenerateAcw = true)]
    public abstract class MoatFactory : global::Java.Lang.Object
    {
        /// <summary>
        /// Cached global handle for the Java class, filled in by the first JNIEnv.FindClass call
        /// that receives it by ref; every later lookup reuses it.
        /// </summary>
        internal static IntPtr java_class_handle;
        /// <summary>
        /// Method IDs stay IntPtr.Zero until their first use, so a zero value here means "not yet
        /// looked up", not "missing".
        /// </summary>
        static IntPtr id_ctor;
        static IntPtr id_create;

        /// <summary>
        /// Every method ID in this document, including the ones the invoker uses, is resolved
        /// against this class reference.
        /// </summary>
        internal static IntPtr class_ref
        {
            get { return JNIEnv.FindClass("com/moat/analytics/mobile/vng/MoatFactory", ref java_class_handle); }
        }

        /// <summary>
        /// Reports the Java class and the managed type that the Java.Lang.Object base uses to tell
        /// this exact type apart from managed subclasses.
        /// </summary>
        protected override IntPtr ThresholdClass
        {
            get { return class_ref; }
        }

        protected override Type ThresholdType
        {
            get { return typeof(MoatFactory); }
        }

        /// <summary>
        /// Wraps an existing Java object; the transfer argument decides whether the wrapper takes
        /// over the given reference or leaves it with the caller.
        /// </summary>
        protected MoatFactory(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        // Metadata.xml XPath constructor reference: path="/api/package[@name='com.moat.analytics.mobile.vng']/class[@name='MoatFactory']/constructor[@name='MoatFactory' and count(parameter)=0]"
        [Register(".ctor", "()V", "")]
        public MoatFactory() : base(IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
        {
            // A non-zero handle means a Java peer is already attached, for example when the object
            // is being activated from the Java side, so building a second peer would orphan the
            // first.
            if (Handle != IntPtr.Zero)
                return;

            // For a managed subclass the Java instance is created from the subclass's own
            // registered Java type, so Java calls to the abstract methods reach that subclass's
            // overrides.
            if (GetType() != typeof(MoatFactory))
            {
                SetHandle(JNIEnv.StartCreateInstance(GetType(), "()V", Array.Empty<JValue>()), JniHandleOwnership.TransferLocalRef);
                // Creation is split in two steps: StartCreateInstance allocates the Java object
                // and SetHandle binds it to this wrapper before FinishCreateInstance runs the Java
                // constructor.
                JNIEnv.FinishCreateInstance(Handle, "()V", Array.Empty<JValue>());
                return;
            }

            // Looks up the no-argument constructor by the JNI name "<init>" and signature "()V" on
            // first use only.
            if (id_ctor == IntPtr.Zero)
                id_ctor = JNIEnv.GetMethodID(class_ref, "<init>", "()V");
            // TransferLocalRef lets the wrapper take over the local reference returned by the
            // allocation.
            SetHandle(JNIEnv.StartCreateInstance(class_ref, id_ctor, Array.Empty<JValue>()), JniHandleOwnership.TransferLocalRef);
            JNIEnv.FinishCreateInstance(Handle, class_ref, id_ctor, Array.Empty<JValue>());
        }

        // Metadata.xml XPath method reference: path="/api/package[@name='com.moat.analytics.mobile.vng']/class[@name='MoatFactory']/method[@name='create' and count(parameter)=0]"
        [Register("create", "()Lcom/moat/analytics/mobile/vng/MoatFactory;", "")]
        public static MoatFactory Create()
        {
            // Resolves the static Java create method once; later calls reuse the cached ID.
            if (id_create == IntPtr.Zero)
                id_create = JNIEnv.GetStaticMethodID(class_ref, "create", "()Lcom/moat/analytics/mobile/vng/MoatFactory;");
            // The returned local reference is handed to the managed wrapper, which becomes its
            // owner, so the caller must not delete it.
            return global::Java.Lang.Object.GetObject<MoatFactory>(JNIEnv.CallStaticObjectMethod(class_ref, id_create), JniHandleOwnership.TransferLocalRef);
        }

        /// <summary>
        /// Holds the delegate that Java invokes for createNativeDisplayTracker; it stays null until
        /// the connector below first runs and is reused from then on.
        /// </summary>
        static Delegate? cb_createNativeDisplayTracker_Landroid_view_View_Ljava_util_Map_;
#pragma warning disable 0169
        /// <summary>
        /// The Register attribute on CreateNativeDisplayTracker names this method, so the runtime
        /// calls it when it binds the native callback for a managed subclass.
        /// </summary>
        static Delegate GetCreateNativeDisplayTracker_Landroid_view_View_Ljava_util_Map_Handler()
        {
            // The delegate is created at most once and stays referenced by this static field for
            // as long as the type is loaded.
            if (cb_createNativeDisplayTracker_Landroid_view_View_Ljava_util_Map_ is null)
                cb_createNativeDisplayTracker_Landroid_view_View_Ljava_util_Map_ = JNINativeWrapper.CreateDelegate((Func<IntPtr, IntPtr, IntPtr, IntPtr, IntPtr>)n_CreateNativeDisplayTracker_Landroid_view_View_Ljava_util_Map_);
            return cb_createNativeDisplayTracker_Landroid_view_View_Ljava_util_Map_;
        }

        /// <summary>
        /// Entry point for Java calls: jnienv and native__this come first, then one handle per Java
        /// parameter, matching the Func signature used above.
        /// </summary>
        static IntPtr n_CreateNativeDisplayTracker_Landroid_view_View_Ljava_util_Map_(IntPtr jnienv, IntPtr native__this, IntPtr native_view, IntPtr native_map)
        {
            // DoNotTransfer is used on every incoming handle because the Java caller still owns
            // these references.
            MoatFactory __this = Java.Lang.Object.GetObject<MoatFactory>(jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            Android.Views.View? p0 = Java.Lang.Object.GetObject<Android.Views.View>(native_view, JniHandleOwnership.DoNotTransfer);
            // Wraps the incoming java.util.Map as a managed dictionary of strings without taking
            // ownership of the map reference.
            IDictionary<string, string>? p1 = global::Android.Runtime.JavaDictionary<string, string>.FromJniHandle(native_map, JniHandleOwnership.DoNotTransfer);
            // Dispatches through the abstract method, so the managed subclass's override produces
            // the tracker.
            global::Com.Moat.Analytics.Mobile.Vng.INativeDisplayTracker? __ret = __this.CreateNativeDisplayTracker(p0, p1);
            // Returns a fresh local reference, which the Java caller takes over as the method
            // result.
            return JNIEnv.ToLocalJniHandle(__ret);
        }
#pragma warning restore 0169

        // Metadata.xml XPath method reference: path="/api/package[@name='com.moat.analytics.mobile.vng']/class[@name='MoatFactory']/method[@name='createNativeDisplayTracker' and count(parameter)=2 and parameter[1][@type='android.view.View'] and parameter[2][@type='java.util.Map&lt;java.lang.String, java.lang.String&gt;']]"
        [Register("createNativeDisplayTracker", "(Landroid/view/View;Ljava/util/Map;)Lcom/moat/analytics/mobile/vng/NativeDisplayTracker;", "GetCreateNativeDisplayTracker_Landroid_view_View_Ljava_util_Map_Handler")]
        public abstract global::Com.Moat.Analytics.Mobile.Vng.INativeDisplayTracker CreateNativeDisplayTracker(global::Android.Views.View p0, IDictionary<string, string> p1);

        /// <summary>
        /// Same lazily created, cached delegate pattern as above, here for the single-string
        /// createNativeVideoTracker callback.
        /// </summary>
        static Delegate? cb_createNativeVideoTracker_Ljava_lang_String_;
#pragma warning disable 0169
        static Delegate GetCreateNativeVideoTracker_Ljava_lang_String_Handler()
        {
            if (cb_createNativeVideoTracker_Ljava_lang_String_ is null)
                cb_createNativeVideoTracker_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate((Func<IntPtr, IntPtr, IntPtr, IntPtr>)n_CreateNativeVideoTracker_Ljava_lang_String_);
            return cb_createNativeVideoTracker_Ljava_lang_String_;
        }

        static IntPtr n_CreateNativeVideoTracker_Ljava_lang_String_(IntPtr jnienv, IntPtr native__this, IntPtr native_placementId)
        {
            MoatFactory __this = Java.Lang.Object.GetObject<MoatFactory>(jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            // Copies the Java string into a managed string; the Java caller keeps the original
            // reference.
            string? p0 = JNIEnv.GetString(native_placementId, JniHandleOwnership.DoNotTransfer);
            global::Com.Moat.Analytics.Mobile.Vng.INativeVideoTracker? __ret = __this.CreateNativeVideoTracker(p0);
            return JNIEnv.ToLocalJniHandle(__ret);
        }
#pragma warning restore 0169

        // Metadata.xml XPath method reference: path="/api/package[@name='com.moat.analytics.mobile.vng']/class[@name='MoatFactory']/method[@name='createNativeVideoTracker' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
        [Register("createNativeVideoTracker", "(Ljava/lang/String;)Lcom/moat/analytics/mobile/vng/NativeVideoTracker;", "GetCreateNativeVideoTracker_Ljava_lang_String_Handler")]
        public abstract global::Com.Moat.Analytics.Mobile.Vng.INativeVideoTracker CreateNativeVideoTracker(string p0);

        /// <summary>
        /// Separate delegate for the ViewGroup overload; Java picks between the two
        /// createWebAdTracker overloads by JNI signature, so each needs its own connector.
        /// </summary>
        static Delegate? cb_createWebAdTracker_Landroid_view_ViewGroup_;
#pragma warning disable 0169
        static Delegate GetCreateWebAdTracker_Landroid_view_ViewGroup_Handler()
        {
            if (cb_createWebAdTracker_Landroid_view_ViewGroup_ is null)
                cb_createWebAdTracker_Landroid_view_ViewGroup_ = JNINativeWrapper.CreateDelegate((Func<IntPtr, IntPtr, IntPtr, IntPtr>)n_CreateWebAdTracker_Landroid_view_ViewGroup_);
            return cb_createWebAdTracker_Landroid_view_ViewGroup_;
        }

        static IntPtr n_CreateWebAdTracker_Landroid_view_ViewGroup_(IntPtr jnienv, IntPtr native__this, IntPtr native_viewGroup)
        {
            MoatFactory __this = Java.Lang.Object.GetObject<MoatFactory>(jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            // The argument is wrapped as ViewGroup, which makes C# overload resolution pick the
            // ViewGroup override below.
            global::Android.Views.ViewGroup? p0 = Java.Lang.Object.GetObject<global::Android.Views.ViewGroup>(native_viewGroup, JniHandleOwnership.DoNotTransfer);
            global::Com.Moat.Analytics.Mobile.Vng.IWebAdTracker? __ret = __this.CreateWebAdTracker(p0);
            return JNIEnv.ToLocalJniHandle(__ret);
        }
#pragma warning restore 0169

        // Metadata.xml XPath method reference: path="/api/package[@name='com.moat.analytics.mobile.vng']/class[@name='MoatFactory']/method[@name='createWebAdTracker' and count(parameter)=1 and parameter[1][@type='android.view.ViewGroup']]"
        [Register("createWebAdTracker", "(Landroid/view/ViewGroup;)Lcom/moat/analytics/mobile/vng/WebAdTracker;", "GetCreateWebAdTracker_Landroid_view_ViewGroup_Handler")]
        public abstract global::Com.Moat.Analytics.Mobile.Vng.IWebAdTracker CreateWebAdTracker(global::Android.Views.ViewGroup p0);

        /// <summary>
        /// Delegate for the WebView overload of createWebAdTracker, created at most once, like the
        /// others.
        /// </summary>
        static Delegate? cb_createWebAdTracker_Landroid_webkit_WebView_;
#pragma warning disable 0169
        static Delegate GetCreateWebAdTracker_Landroid_webkit_WebView_Handler()
        {
            if (cb_createWebAdTracker_Landroid_webkit_WebView_ is null)
                cb_createWebAdTracker_Landroid_webkit_WebView_ = JNINativeWrapper.CreateDelegate((Func<IntPtr, IntPtr, IntPtr, IntPtr>)n_CreateWebAdTracker_Landroid_webkit_WebView_);
            return cb_createWebAdTracker_Landroid_webkit_WebView_;
        }

        static IntPtr n_CreateWebAdTracker_Landroid_webkit_WebView_(IntPtr jnienv, IntPtr native__this, IntPtr native_webView)
        {
            MoatFactory __this = Java.Lang.Object.GetObject<MoatFactory>(jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            // Wrapping as WebView makes C# resolve the call to the WebView override instead of the
            // ViewGroup one.
            global::Android.Webkit.WebView? p0 = Java.Lang.Object.GetObject<global::Android.Webkit.WebView>(native_webView, JniHandleOwnership.DoNotTransfer);
            global::Com.Moat.Analytics.Mobile.Vng.IWebAdTracker? __ret = __this.CreateWebAdTracker(p0);
            return JNIEnv.ToLocalJniHandle(__ret);
        }
#pragma warning restore 0169

        // Metadata.xml XPath method reference: path="/api/package[@name='com.moat.analytics.mobile.vng']/class[@name='MoatFactory']/method[@name='createWebAdTracker' and count(parameter)=1 and parameter[1][@type='android.webkit.WebView']]"
        [Register("createWebAdTracker", "(Landroid/webkit/WebView;)Lcom/moat/analytics/mobile/vng/WebAdTracker;", "GetCreateWebAdTracker_Landroid_webkit_WebView_Handler")]
        public abstract global::Com.Moat.Analytics.Mobile.Vng.IWebAdTracker CreateWebAdTracker(global::Android.Webkit.WebView p0);
    }

    /// <summary>
    /// Concrete wrapper for Java instances exposed as the abstract factory: each override forwards
    /// to the Java method on the wrapped handle.
    /// </summary>
    [Register("com/moat/analytics/mobile/vng/MoatFactory", DoNotGenerateAcw = true)]
    internal class MoatFactoryInvoker : MoatFactory
    {
        /// <summary>
        /// Per-method IDs for virtual calls, resolved against the base class reference on first use
        /// and shared by all invoker instances.
        /// </summary>
        static IntPtr id_createNativeDisplayTracker_Landroid_view_View_Ljava_util_Map_;
        static IntPtr id_createNativeVideoTracker_Ljava_lang_String_;
        static IntPtr id_createWebAdTracker_Landroid_view_ViewGroup_;
        static IntPtr id_createWebAdTracker_Landroid_webkit_WebView_;

        public MoatFactoryInvoker(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer)
        {
        }

        /// <summary>
        /// Reports the invoker type itself so the base treats it separately from MoatFactory and
        /// from user subclasses.
        /// </summary>
        protected override Type ThresholdType
        {
            get { return typeof(MoatFactoryInvoker); }
        }

        [Register("createNativeDisplayTracker", "(Landroid/view/View;Ljava/util/Map;)Lcom/moat/analytics/mobile/vng/NativeDisplayTracker;", "GetCreateNativeDisplayTracker_Landroid_view_View_Ljava_util_Map_Handler")]
        public override unsafe global::Com.Moat.Analytics.Mobile.Vng.INativeDisplayTracker CreateNativeDisplayTracker(global::Android.Views.View p0, IDictionary<string, string> p1)
        {
            // The lookup uses the same JNI signature as the Register attribute, so it finds the
            // exact Java overload being forwarded to.
            if (id_createNativeDisplayTracker_Landroid_view_View_Ljava_util_Map_ == IntPtr.Zero)
                id_createNativeDisplayTracker_Landroid_view_View_Ljava_util_Map_ = JNIEnv.GetMethodID(class_ref, "createNativeDisplayTracker", "(Landroid/view/View;Ljava/util/Map;)Lcom/moat/analytics/mobile/vng/NativeDisplayTracker;");
            // The managed dictionary is converted into a new Java map local reference, which this
            // method owns and must release.
            IntPtr native_p1 = global::Android.Runtime.JavaDictionary<string, string>.ToLocalJniHandle(p1);
            // The try/finally makes sure the temporary map reference is deleted even if the Java
            // call throws.
            try
            {
                // Arguments go into a stack buffer in Java parameter order: the View first, then
                // the Map.
                JValue* __args = stackalloc JValue[2];
                // The view is passed through its own existing handle, so no extra reference is
                // created for it.
                __args[0] = new JValue(p0);
                __args[1] = new JValue(native_p1);
                // CallObjectMethod does a virtual call on the wrapped Java object; the returned
                // tracker's local reference is handed to the managed wrapper.
                return global::Java.Lang.Object.GetObject<global::Com.Moat.Analytics.Mobile.Vng.INativeDisplayTracker>(JNIEnv.CallObjectMethod(Handle, id_createNativeDisplayTracker_Landroid_view_View_Ljava_util_Map_, __args), JniHandleOwnership.TransferLocalRef);
            }
            finally
            {
                // Deleted only after the call returns, because the Java method reads the map
                // during the call.
                JNIEnv.DeleteLocalRef(native_p1);
            }
        }

        [Register("createNativeVideoTracker", "(Ljava/lang/String;)Lcom/moat/analytics/mobile/vng/NativeVideoTracker;", "GetCreateNativeVideoTracker_Ljava_lang_String_Handler")]
        public override unsafe global::Com.Moat.Analytics.Mobile.Vng.INativeVideoTracker CreateNativeVideoTracker(string p0)
        {
            if (id_createNativeVideoTracker_Ljava_lang_String_ == IntPtr.Zero)
                id_createNativeVideoTracker_Ljava_lang_String_ = JNIEnv.GetMethodID(class_ref, "createNativeVideoTracker", "(Ljava/lang/String;)Lcom/moat/analytics/mobile/vng/NativeVideoTracker;");
            // NewString creates a Java string local reference from the managed string; it is
            // released in the finally block below.
            IntPtr native_p0 = JNIEnv.NewString(p0);
            try
            {
                // One slot, holding only the Java string handle.
                JValue* __args = stackalloc JValue[1];
                __args[0] = new JValue(native_p0);
                return global::Java.Lang.Object.GetObject<global::Com.Moat.Analytics.Mobile.Vng.INativeVideoTracker>(JNIEnv.CallObjectMethod(Handle, id_createNativeVideoTracker_Ljava_lang_String_, __args), JniHandleOwnership.TransferLocalRef);
            }
            finally
            {
                // Frees the temporary string reference whether the call succeeded or threw.
                JNIEnv.DeleteLocalRef(native_p0);
            }
        }

        [Register("createWebAdTracker", "(Landroid/view/ViewGroup;)Lcom/moat/analytics/mobile/vng/WebAdTracker;", "GetCreateWebAdTracker_Landroid_view_ViewGroup_Handler")]
        public override unsafe global::Com.Moat.Analytics.Mobile.Vng.IWebAdTracker CreateWebAdTracker(global::Android.Views.ViewGroup p0)
        {
            if (id_createWebAdTracker_Landroid_view_ViewGroup_ == IntPtr.Zero)
                id_createWebAdTracker_Landroid_view_ViewGroup_ = JNIEnv.GetMethodID(class_ref, "createWebAdTracker", "(Landroid/view/ViewGroup;)Lcom/moat/analytics/mobile/vng/WebAdTracker;");
            // No temporary references are created here, because the view group is passed by its
            // own handle, so there is no try/finally.
            JValue* __args = stackalloc JValue[1];
            __args[0] = new JValue(p0);
            // The result's local reference goes to the managed wrapper, which owns it from then
            // on.
            return global::Java.Lang.Object.GetObject<global::Com.Moat.Analytics.Mobile.Vng.IWebAdTracker>(JNIEnv.CallObjectMethod(Handle, id_createWebAdTracker_Landroid_view_ViewGroup_, __args), JniHandleOwnership.TransferLocalRef);
        }

        [Register("createWebAdTracker", "(Landroid/webkit/WebView;)Lcom/moat/analytics/mobile/vng/WebAdTracker;", "GetCreateWebAdTracker_Landroid_webkit_WebView_Handler")]
        public override unsafe global::Com.Moat.Analytics.Mobile.Vng.IWebAdTracker CreateWebAdTracker(global::Android.Webkit.WebView p0)
        {
            // This ID is separate from the ViewGroup overload's ID because the two JNI signatures
            // resolve to different Java methods.
            if (id_createWebAdTracker_Landroid_webkit_WebView_ == IntPtr.Zero)
                id_createWebAdTracker_Landroid_webkit_WebView_ = JNIEnv.GetMethodID(class_ref, "createWebAdTracker", "(Landroid/webkit/WebView;)Lcom/moat/analytics/mobile/vng/WebAdTracker;");
            JValue* __args = stackalloc JValue[1];
            // The WebView is passed by its existing handle, so, as in the ViewGroup overload,
            // there is nothing to release after the call.
            __args[0] = new JValue(p0);
            return global::Java.Lang.Object.GetObject<global::Com.Moat.Analytics.Mobile.Vng.IWebAdTracker>(JNIEnv.CallObjectMethod(Handle, id_createWebAdTracker_Landroid_webkit_WebView_, __args), JniHandleOwnership.TransferLocalRef);
        }
    }
}
