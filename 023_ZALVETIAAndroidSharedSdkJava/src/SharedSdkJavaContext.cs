/*
 * Wraps a Java class as a managed peer object, so C# code can read values from it and call its
 * operations, and so a managed subclass can override them. All calls go through one static member
 * cache that resolves Java methods from "name.signature" strings. Each Java method has a set of
 * members that work together: a static field holding a callback delegate, a handler getter named
 * in the Register attribute, a static n_ callback that turns raw JNI pointers into the managed
 * peer and its arguments and then calls the public virtual member, and that public member, which
 * calls into Java. Before any member is called, the Context constructor has to create the Java
 * instance and bind its handle. Strings that cross the boundary become JNI local references, and
 * these are released after each call.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace ZALVETIA.Android.SharedSdkJava
{
    /// <summary>
    /// Binds this type to the Java class with this JNI name. DoNotGenerateAcw means no Java wrapper
    /// class is produced for this type, so the named Java class must already exist. Its method
    /// names and signatures must match the encoded strings used throughout this class.
    /// </summary>
    [global::Android.Runtime.RegisterAttribute("CS/Android/SharedSdkJava/SharedSdkJavaContext", DoNotGenerateAcw = true)]
    public class SharedSdkJavaContext : global::Java.Lang.Object
    {
        /// <summary>
        /// One cache is shared by every instance. It looks up the Java class once and caches method
        /// IDs keyed by the "name.signature" strings passed to InstanceMethods. Each string must
        /// therefore equal the Java declaration exactly, including case: GetApiLevel is capitalized
        /// but getFreeMemoryMb is not.
        /// </summary>
        static readonly JniPeerMembers _members = new XAPeerMembers ("CS/Android/SharedSdkJava/SharedSdkJavaContext", typeof (SharedSdkJavaContext));

        /// <summary>
        /// Raw JNI handle of the bound Java class. The "new" modifier hides the base member, so
        /// code that reads class_ref on this type gets this class and not java.lang.Object.
        /// </summary>
        internal static new IntPtr class_ref
        {
            get
            {
                // This handle is owned by the member cache; callers must not delete it.
                return _members.JniPeerType.PeerReference.Handle;
            }
        }

        /// <summary>
        /// Gives the base Java.Lang.Object this type's member cache, so operations done at the base
        /// level resolve against the bound Java class.
        /// </summary>
        [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
		public override global::Java.Interop.JniPeerMembers JniPeerMembers
		{
			get { return _members; }
		}

        /// <summary>
        /// Together with ThresholdType, this lets the runtime tell whether an instance is exactly
        /// this type or a managed subclass. For a subclass, the InvokeVirtual calls below dispatch
        /// non-virtually to this Java class, so an override that calls base does not loop back into
        /// itself.
        /// </summary>
        [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
		protected override IntPtr ThresholdClass
		{
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

        /// <summary>
        /// The managed type recorded in the member cache, which is SharedSdkJavaContext itself. The
        /// runtime compares it against the runtime type of the instance making a call.
        /// </summary>
        [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
		protected override global::System.Type ThresholdType
		{
			get { return _members.ManagedPeerType; }
		}

        /// <summary>
        /// Used by the runtime to wrap a Java instance that already exists, for example when
        /// GetObject in the callbacks below finds no peer. The transfer argument says whether this
        /// peer takes over the JNI reference or only borrows it.
        /// </summary>
        protected SharedSdkJavaContext(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// Creates the Java object through its (Context) constructor. The base is given a zero
        /// handle, so no Java object exists until the steps below run.
        /// </summary>
        [Register (".ctor", "(Landroid/content/Context;)V", "")]
        public unsafe SharedSdkJavaContext (global::Android.Content.Context p0) : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
        {
            // A non-zero handle here means the peer was already bound to a Java instance while the
            // base was being constructed, so this constructor must not create a second one.
            if (Handle != IntPtr.Zero) return;

            try {
                // The single constructor argument is the Context wrapper's handle, or a null JNI
                // reference when p0 is null.
                JniArgumentValue* __args = stackalloc JniArgumentValue [1];
                __args [0] = new JniArgumentValue ((p0 == null) ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
                // StartCreateInstance uses GetType(), which may be a managed subclass, to create
                // the Java object, and returns a local reference to it.
                var __r = _members.InstanceMethods.StartCreateInstance ("(Landroid/content/Context;)V", GetType (), __args);
                // The handle is bound before FinishCreateInstance. For a managed subclass the Java
                // constructor runs during that finishing step, so any Java-to-managed callback
                // made from the constructor already finds this peer. TransferLocalRef hands the
                // local reference to the peer.
                SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
                _members.InstanceMethods.FinishCreateInstance ("(Landroid/content/Context;)V", this, __args);
            } finally {
                // Keeps the managed Context wrapper reachable until the JNI calls have finished,
                // so its handle cannot be released while Java is still using it.
                GC.KeepAlive (p0);
            }
        }

        
#pragma warning disable 0169
        /// <summary>
        /// The delegate is held in a static field so it stays rooted for as long as Java holds the
        /// native function pointer registered for it.
        /// </summary>
        static Delegate cb_GetApiLevel;
#pragma warning restore 0169
        /// <summary>
        /// This getter is named in the Register attribute of ApiLevel. When a managed subclass
        /// overrides the property, the runtime calls it to get the delegate to register as the Java
        /// method's native implementation. CreateDelegate wraps n_GetApiLevel so that a managed
        /// exception is raised in Java rather than crossing JNI unhandled.
        /// </summary>
        static Delegate GetGetApiLevelHandler ()
        {
            // Creation is lazy and takes no lock. If two threads race here, each builds a delegate
            // and the last store wins; both delegates wrap the same method.
            if (cb_GetApiLevel == null)
                cb_GetApiLevel = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_I) n_GetApiLevel);
            return cb_GetApiLevel;
        }

        static int n_GetApiLevel (IntPtr jnienv, IntPtr native__this)
        {
            // DoNotTransfer is used because the reference belongs to the Java caller. GetObject
            // returns the existing managed peer or wraps the reference in a new one. The trailing
            // ! only silences the nullable warning and checks nothing.
            var __this = global::Java.Lang.Object.GetObject<global::ZALVETIA.Android.SharedSdkJava.SharedSdkJavaContext> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
            // Goes through the virtual property so that a managed override runs. Without an
            // override, the base getter calls straight back into Java.
            return __this.ApiLevel;
        }

        public unsafe virtual int ApiLevel {
            [Register ("GetApiLevel", "()I", "GetGetApiLevelHandler")]
            get {
                return _members.InstanceMethods.InvokeVirtualInt32Method ("GetApiLevel.()I", this, null);
            }
        }
#pragma warning disable 0169
        /// <summary>
        /// Callback cache for ApiLevel2, which follows the same pattern as ApiLevel.
        /// </summary>
        static Delegate cb_GetApiLevel2;
#pragma warning restore 0169
        static Delegate GetGetApiLevel2Handler ()
        {
            if (cb_GetApiLevel2 == null)
                cb_GetApiLevel2 = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_J) n_GetApiLevel2);
            return cb_GetApiLevel2;
        }

        /// <summary>
        /// Returns a long because the Java method's signature is ()J, and the delegate type is
        /// _JniMarshal_PP_J to match.
        /// </summary>
        static long n_GetApiLevel2 (IntPtr jnienv, IntPtr native__this)
        {
            var __this = global::Java.Lang.Object.GetObject<global::ZALVETIA.Android.SharedSdkJava.SharedSdkJavaContext> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
            return __this.ApiLevel2;
        }

        public unsafe virtual long ApiLevel2 {
            [Register ("GetApiLevel2", "()J", "GetGetApiLevel2Handler")]
            get {
                // Uses the 64-bit invoke because the Java method returns a long, unlike the
                // int-returning GetApiLevel.
                return _members.InstanceMethods.InvokeVirtualInt64Method ("GetApiLevel2.()J", this, null);
            }
        }
#pragma warning disable 0169
        static Delegate cb_GetCacheDirAbsolutePath;
#pragma warning restore 0169
        static Delegate GetGetCacheDirAbsolutePathHandler ()
        {
            if (cb_GetCacheDirAbsolutePath == null)
                cb_GetCacheDirAbsolutePath = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_L) n_GetCacheDirAbsolutePath);
            return cb_GetCacheDirAbsolutePath;
        }

        /// <summary>
        /// The managed string becomes a new JNI local reference, which Java receives as the
        /// method's return value. A null property value is returned as a null reference.
        /// </summary>
        static IntPtr n_GetCacheDirAbsolutePath (IntPtr jnienv, IntPtr native__this)
        {
            var __this = global::Java.Lang.Object.GetObject<global::ZALVETIA.Android.SharedSdkJava.SharedSdkJavaContext> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
            return JNIEnv.NewString (__this.CacheDirAbsolutePath);
        }

        public unsafe virtual string CacheDirAbsolutePath {
            [Register ("GetCacheDirAbsolutePath", "()Ljava/lang/String;", "GetGetCacheDirAbsolutePathHandler")]
            get {
                // TransferLocalRef lets GetString delete the returned local reference after
                // copying its contents into a managed string, so repeated reads do not pile up
                // local references.
                return JNIEnv.GetString (_members.InstanceMethods.InvokeVirtualObjectMethod ("GetCacheDirAbsolutePath.()Ljava/lang/String;", this, null).Handle, JniHandleOwnership.TransferLocalRef);
            }
        }
#pragma warning disable 0169
        static Delegate cb_GetFilesDirAbsolutePath;
#pragma warning restore 0169
        static Delegate GetGetFilesDirAbsolutePathHandler ()
        {
            if (cb_GetFilesDirAbsolutePath == null)
                cb_GetFilesDirAbsolutePath = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_L) n_GetFilesDirAbsolutePath);
            return cb_GetFilesDirAbsolutePath;
        }

        static IntPtr n_GetFilesDirAbsolutePath (IntPtr jnienv, IntPtr native__this)
        {
            var __this = global::Java.Lang.Object.GetObject<global::ZALVETIA.Android.SharedSdkJava.SharedSdkJavaContext> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
            // Same string return path as the cache directory callback.
            return JNIEnv.NewString (__this.FilesDirAbsolutePath);
        }

        public unsafe virtual string FilesDirAbsolutePath {
            [Register ("GetFilesDirAbsolutePath", "()Ljava/lang/String;", "GetGetFilesDirAbsolutePathHandler")]
            get {
                // Same read pattern as CacheDirAbsolutePath, against the Java
                // GetFilesDirAbsolutePath method.
                return JNIEnv.GetString (_members.InstanceMethods.InvokeVirtualObjectMethod ("GetFilesDirAbsolutePath.()Ljava/lang/String;", this, null).Handle, JniHandleOwnership.TransferLocalRef);
            }
        }
#pragma warning disable 0169
        /// <summary>
        /// The field's lowercase name follows the Java method name. Only the handler below refers
        /// to it, so a rename must change both.
        /// </summary>
        static Delegate cb_getFreeMemoryMb;
#pragma warning restore 0169
        static Delegate GetGetFreeMemoryMbHandler ()
        {
            if (cb_getFreeMemoryMb == null)
                cb_getFreeMemoryMb = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_J) n_GetFreeMemoryMb);
            return cb_getFreeMemoryMb;
        }

        static long n_GetFreeMemoryMb (IntPtr jnienv, IntPtr native__this)
        {
            var __this = global::Java.Lang.Object.GetObject<global::ZALVETIA.Android.SharedSdkJava.SharedSdkJavaContext> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
            return __this.FreeMemoryMb;
        }

        public unsafe virtual long FreeMemoryMb {
            [Register ("getFreeMemoryMb", "()J", "GetGetFreeMemoryMbHandler")]
            get {
                // The encoded name starts in lowercase, unlike GetApiLevel, because it must equal
                // the Java method name exactly.
                return _members.InstanceMethods.InvokeVirtualInt64Method ("getFreeMemoryMb.()J", this, null);
            }
        }
#pragma warning disable 0169
        static Delegate cb_GetPlatform;
#pragma warning restore 0169
        static Delegate GetGetPlatformHandler ()
        {
            if (cb_GetPlatform == null)
                cb_GetPlatform = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_L) n_GetPlatform);
            return cb_GetPlatform;
        }

        static IntPtr n_GetPlatform (IntPtr jnienv, IntPtr native__this)
        {
            var __this = global::Java.Lang.Object.GetObject<global::ZALVETIA.Android.SharedSdkJava.SharedSdkJavaContext> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
            // The Platform string goes back to Java as a new local reference.
            return JNIEnv.NewString (__this.Platform);
        }

        public unsafe virtual string Platform {
            [Register ("GetPlatform", "()Ljava/lang/String;", "GetGetPlatformHandler")]
            get {
                // Reads a string from the Java GetPlatform method; the returned reference is freed
                // after the copy.
                return JNIEnv.GetString (_members.InstanceMethods.InvokeVirtualObjectMethod ("GetPlatform.()Ljava/lang/String;", this, null).Handle, JniHandleOwnership.TransferLocalRef);
            }
        }
#pragma warning disable 0169
        static Delegate cb_getProxyInfo;
#pragma warning restore 0169
        static Delegate GetGetProxyInfoHandler ()
        {
            if (cb_getProxyInfo == null)
                cb_getProxyInfo = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_L) n_GetProxyInfo);
            return cb_getProxyInfo;
        }

        static IntPtr n_GetProxyInfo (IntPtr jnienv, IntPtr native__this)
        {
            var __this = global::Java.Lang.Object.GetObject<global::ZALVETIA.Android.SharedSdkJava.SharedSdkJavaContext> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
            // Same return path as the other string-valued callbacks.
            return JNIEnv.NewString (__this.ProxyInfo);
        }

        public unsafe virtual string ProxyInfo {
            [Register ("getProxyInfo", "()Ljava/lang/String;", "GetGetProxyInfoHandler")]
            get {
                // The encoded name is lowercase getProxyInfo, matching the Java declaration.
                return JNIEnv.GetString (_members.InstanceMethods.InvokeVirtualObjectMethod ("getProxyInfo.()Ljava/lang/String;", this, null).Handle, JniHandleOwnership.TransferLocalRef);
            }
        }
#pragma warning disable 0169
        static Delegate cb_getTotalMemoryMb;
#pragma warning restore 0169
        static Delegate GetGetTotalMemoryMbHandler ()
        {
            if (cb_getTotalMemoryMb == null)
                cb_getTotalMemoryMb = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_J) n_GetTotalMemoryMb);
            return cb_getTotalMemoryMb;
        }

        static long n_GetTotalMemoryMb (IntPtr jnienv, IntPtr native__this)
        {
            var __this = global::Java.Lang.Object.GetObject<global::ZALVETIA.Android.SharedSdkJava.SharedSdkJavaContext> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
            // The long value is passed through without conversion.
            return __this.TotalMemoryMb;
        }

        public unsafe virtual long TotalMemoryMb {
            [Register ("getTotalMemoryMb", "()J", "GetGetTotalMemoryMbHandler")]
            get {
                // 64-bit read, like FreeMemoryMb. Both values come straight from Java, with no
                // scaling done here.
                return _members.InstanceMethods.InvokeVirtualInt64Method ("getTotalMemoryMb.()J", this, null);
            }
        }
#pragma warning disable 0169
        static Delegate cb_GetUserAgent;
#pragma warning restore 0169
        static Delegate GetGetUserAgentHandler ()
        {
            if (cb_GetUserAgent == null)
                cb_GetUserAgent = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_L) n_GetUserAgent);
            return cb_GetUserAgent;
        }

        static IntPtr n_GetUserAgent (IntPtr jnienv, IntPtr native__this)
        {
            var __this = global::Java.Lang.Object.GetObject<global::ZALVETIA.Android.SharedSdkJava.SharedSdkJavaContext> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
            // The UserAgent string goes back to Java as a new local reference.
            return JNIEnv.NewString (__this.UserAgent);
        }

        public unsafe virtual string UserAgent {
            [Register ("GetUserAgent", "()Ljava/lang/String;", "GetGetUserAgentHandler")]
            get {
                // Reads a string from the Java GetUserAgent method; the returned local reference
                // is freed once copied.
                return JNIEnv.GetString (_members.InstanceMethods.InvokeVirtualObjectMethod ("GetUserAgent.()Ljava/lang/String;", this, null).Handle, JniHandleOwnership.TransferLocalRef);
            }
        }
#pragma warning disable 0169
        static Delegate cb_GetKeyValueFromAccountStorage_Ljava_lang_String_Ljava_lang_String_;
#pragma warning restore 0169
        static Delegate GetGetKeyValueFromAccountStorage_Ljava_lang_String_Ljava_lang_String_Handler ()
        {
            if (cb_GetKeyValueFromAccountStorage_Ljava_lang_String_Ljava_lang_String_ == null)
                cb_GetKeyValueFromAccountStorage_Ljava_lang_String_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPLL_L) n_GetKeyValueFromAccountStorage_Ljava_lang_String_Ljava_lang_String_);
            return cb_GetKeyValueFromAccountStorage_Ljava_lang_String_Ljava_lang_String_;
        }

        /// <summary>
        /// Both Java strings are borrowed with DoNotTransfer, because the JNI caller owns its
        /// argument references. A null Java string arrives as a null managed string.
        /// </summary>
        static IntPtr n_GetKeyValueFromAccountStorage_Ljava_lang_String_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, IntPtr native_p1)
        {
            var __this = global::Java.Lang.Object.GetObject<global::ZALVETIA.Android.SharedSdkJava.SharedSdkJavaContext> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
            var p0 = JNIEnv.GetString (native_p0, JniHandleOwnership.DoNotTransfer)!;
            var p1 = JNIEnv.GetString (native_p1, JniHandleOwnership.DoNotTransfer)!;
            // The result is passed back as a new local reference, which Java receives as the
            // return value.
            return JNIEnv.NewString (__this.GetKeyValueFromAccountStorage (p0, p1));
        }

        [Register ("GetKeyValueFromAccountStorage", "(Ljava/lang/String;Ljava/lang/String;)Ljava/lang/String;", "GetGetKeyValueFromAccountStorage_Ljava_lang_String_Ljava_lang_String_Handler")]
        public unsafe virtual string GetKeyValueFromAccountStorage (string p0, string p1)
        {
            // These local references are deleted in finally because the local reference table has
            // a fixed size. Managed code that calls this repeatedly without returning to Java
            // would otherwise fill it.
            IntPtr native_p0 = JNIEnv.NewString (p0);
            IntPtr native_p1 = JNIEnv.NewString (p1);
            try {
                // The two argument slots live on the stack for just this call and must follow the
                // signature's order: p0 first, then p1.
                JniArgumentValue* __args = stackalloc JniArgumentValue [2];
                __args [0] = new JniArgumentValue (native_p0);
                __args [1] = new JniArgumentValue (native_p1);
                var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod ("GetKeyValueFromAccountStorage.(Ljava/lang/String;Ljava/lang/String;)Ljava/lang/String;", this, __args);
                // The returned local reference is handed to GetString, which frees it. The
                // argument references are freed separately in finally, whether or not the call
                // throws.
                return JNIEnv.GetString (__rm.Handle, JniHandleOwnership.TransferLocalRef);
            } finally {
                JNIEnv.DeleteLocalRef (native_p0);
                JNIEnv.DeleteLocalRef (native_p1);
            }
        }
#pragma warning disable 0169
        static Delegate cb_SetKeyValueToAccountStorage_Ljava_lang_String_Ljava_lang_String_;
#pragma warning restore 0169
        static Delegate GetSetKeyValueToAccountStorage_Ljava_lang_String_Ljava_lang_String_Handler ()
        {
            if (cb_SetKeyValueToAccountStorage_Ljava_lang_String_Ljava_lang_String_ == null)
                cb_SetKeyValueToAccountStorage_Ljava_lang_String_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPLL_V) n_SetKeyValueToAccountStorage_Ljava_lang_String_Ljava_lang_String_);
            return cb_SetKeyValueToAccountStorage_Ljava_lang_String_Ljava_lang_String_;
        }

        /// <summary>
        /// Void callback: nothing is returned to Java, so no result string is created.
        /// </summary>
        static void n_SetKeyValueToAccountStorage_Ljava_lang_String_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, IntPtr native_p1)
        {
            var __this = global::Java.Lang.Object.GetObject<global::ZALVETIA.Android.SharedSdkJava.SharedSdkJavaContext> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
            var p0 = JNIEnv.GetString (native_p0, JniHandleOwnership.DoNotTransfer)!;
            var p1 = JNIEnv.GetString (native_p1, JniHandleOwnership.DoNotTransfer)!;
            __this.SetKeyValueToAccountStorage (p0, p1);
        }

        [Register ("SetKeyValueToAccountStorage", "(Ljava/lang/String;Ljava/lang/String;)V", "GetSetKeyValueToAccountStorage_Ljava_lang_String_Ljava_lang_String_Handler")]
        public unsafe virtual void SetKeyValueToAccountStorage (string p0, string p1)
        {
            IntPtr native_p0 = JNIEnv.NewString (p0);
            IntPtr native_p1 = JNIEnv.NewString (p1);
            try {
                JniArgumentValue* __args = stackalloc JniArgumentValue [2];
                __args [0] = new JniArgumentValue (native_p0);
                __args [1] = new JniArgumentValue (native_p1);
                // The void invoke is used because the signature ends in V; the two argument
                // references are released afterwards.
                _members.InstanceMethods.InvokeVirtualVoidMethod ("SetKeyValueToAccountStorage.(Ljava/lang/String;Ljava/lang/String;)V", this, __args);
            } finally {
                JNIEnv.DeleteLocalRef (native_p0);
                JNIEnv.DeleteLocalRef (native_p1);
            }
        }
#pragma warning disable 0169
        static Delegate cb_SetNotificationEnabledMode_Z;
#pragma warning restore 0169
        static Delegate GetSetNotificationEnabledMode_ZHandler ()
        {
            if (cb_SetNotificationEnabledMode_Z == null)
                cb_SetNotificationEnabledMode_Z = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPZ_V) n_SetNotificationEnabledMode_Z);
            return cb_SetNotificationEnabledMode_Z;
        }

        /// <summary>
        /// The jboolean is already marshalled to bool by the _JniMarshal_PPZ_V delegate type, so no
        /// conversion happens here.
        /// </summary>
        static void n_SetNotificationEnabledMode_Z (IntPtr jnienv, IntPtr native__this, bool p0)
        {
            var __this = global::Java.Lang.Object.GetObject<global::ZALVETIA.Android.SharedSdkJava.SharedSdkJavaContext> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
            __this.SetNotificationEnabledMode (p0);
        }

        [Register ("SetNotificationEnabledMode", "(Z)V", "GetSetNotificationEnabledMode_ZHandler")]
        public unsafe virtual void SetNotificationEnabledMode (bool p0)
        {
            // A primitive argument needs no local reference, so there is no try/finally cleanup,
            // unlike the string methods.
            var native_p0 = p0;
            JniArgumentValue* __args = stackalloc JniArgumentValue [1];
            __args [0] = new JniArgumentValue (native_p0);
            _members.InstanceMethods.InvokeVirtualVoidMethod ("SetNotificationEnabledMode.(Z)V", this, __args);
        }
#pragma warning disable 0169
        static Delegate cb_ShowAppExitDialog;
#pragma warning restore 0169
        static Delegate GetShowAppExitDialogHandler ()
        {
            if (cb_ShowAppExitDialog == null)
                cb_ShowAppExitDialog = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_V) n_ShowAppExitDialog);
            return cb_ShowAppExitDialog;
        }

        /// <summary>
        /// No arguments to convert; only the peer is resolved before calling ShowAppExitDialog.
        /// </summary>
        static void n_ShowAppExitDialog (IntPtr jnienv, IntPtr native__this)
        {
            var __this = global::Java.Lang.Object.GetObject<global::ZALVETIA.Android.SharedSdkJava.SharedSdkJavaContext> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
            __this.ShowAppExitDialog ();
        }

        [Register ("ShowAppExitDialog", "()V", "GetShowAppExitDialogHandler")]
        public unsafe virtual void ShowAppExitDialog ()
        {
            // Passes null as the argument array because the ()V method takes no parameters.
            _members.InstanceMethods.InvokeVirtualVoidMethod ("ShowAppExitDialog.()V", this, null);
        }
#pragma warning disable 0169
        static Delegate cb_Vibrate_I;
#pragma warning restore 0169
        static Delegate GetVibrate_IHandler ()
        {
            if (cb_Vibrate_I == null)
                cb_Vibrate_I = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPI_V) n_Vibrate_I);
            return cb_Vibrate_I;
        }

        /// <summary>
        /// The int p0 is passed through unchanged. Any range checking is left to the Java method or
        /// to a managed override.
        /// </summary>
        static void n_Vibrate_I (IntPtr jnienv, IntPtr native__this, int p0)
        {
            var __this = global::Java.Lang.Object.GetObject<global::ZALVETIA.Android.SharedSdkJava.SharedSdkJavaContext> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
            __this.Vibrate (p0);
        }

        [Register ("Vibrate", "(I)V", "GetVibrate_IHandler")]
        public unsafe virtual void Vibrate (int p0)
        {
            var native_p0 = p0;
            JniArgumentValue* __args = stackalloc JniArgumentValue [1];
            __args [0] = new JniArgumentValue (native_p0);
            // The single int slot matches the (I)V signature.
            _members.InstanceMethods.InvokeVirtualVoidMethod ("Vibrate.(I)V", this, __args);
        }
#pragma warning disable 0169
        static Delegate cb_allowSleep;
#pragma warning restore 0169
        static Delegate GetAllowSleepHandler ()
        {
            if (cb_allowSleep == null)
                cb_allowSleep = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_V) n_AllowSleep);
            // Returns the same cached delegate on every call after the first.
            return cb_allowSleep;
        }

        static void n_AllowSleep (IntPtr jnienv, IntPtr native__this)
        {
            var __this = global::Java.Lang.Object.GetObject<global::ZALVETIA.Android.SharedSdkJava.SharedSdkJavaContext> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
            // Runs a managed override of AllowSleep if one exists; otherwise this calls back into
            // Java.
            __this.AllowSleep ();
        }

        [Register ("allowSleep", "()V", "GetAllowSleepHandler")]
        public unsafe virtual void AllowSleep ()
        {
            // The encoded name is lowercase allowSleep, matching the Java method.
            _members.InstanceMethods.InvokeVirtualVoidMethod ("allowSleep.()V", this, null);
        }
#pragma warning disable 0169
        static Delegate cb_closeWebView;
#pragma warning restore 0169
        static Delegate GetCloseWebViewHandler ()
        {
            if (cb_closeWebView == null)
                cb_closeWebView = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_V) n_CloseWebView);
            return cb_closeWebView;
        }

        static void n_CloseWebView (IntPtr jnienv, IntPtr native__this)
        {
            var __this = global::Java.Lang.Object.GetObject<global::ZALVETIA.Android.SharedSdkJava.SharedSdkJavaContext> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
            __this.CloseWebView ();
        }

        [Register ("closeWebView", "()V", "GetCloseWebViewHandler")]
        public unsafe virtual void CloseWebView ()
        {
            // Void call with no arguments, dispatched like the other ()V methods.
            _members.InstanceMethods.InvokeVirtualVoidMethod ("closeWebView.()V", this, null);
        }
#pragma warning disable 0169
        static Delegate cb_hideInput;
#pragma warning restore 0169
        static Delegate GetHideInputHandler ()
        {
            if (cb_hideInput == null)
                cb_hideInput = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_V) n_HideInput);
            return cb_hideInput;
        }

        static void n_HideInput (IntPtr jnienv, IntPtr native__this)
        {
            var __this = global::Java.Lang.Object.GetObject<global::ZALVETIA.Android.SharedSdkJava.SharedSdkJavaContext> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
            __this.HideInput ();
        }

        [Register ("hideInput", "()V", "GetHideInputHandler")]
        public unsafe virtual void HideInput ()
        {
            // Void call with no arguments. Any result of hiding the input happens on the Java
            // side.
            _members.InstanceMethods.InvokeVirtualVoidMethod ("hideInput.()V", this, null);
        }
#pragma warning disable 0169
        static Delegate cb_keepAwake;
#pragma warning restore 0169
        static Delegate GetKeepAwakeHandler ()
        {
            if (cb_keepAwake == null)
                cb_keepAwake = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_V) n_KeepAwake);
            return cb_keepAwake;
        }

        static void n_KeepAwake (IntPtr jnienv, IntPtr native__this)
        {
            var __this = global::Java.Lang.Object.GetObject<global::ZALVETIA.Android.SharedSdkJava.SharedSdkJavaContext> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
            __this.KeepAwake ();
        }

        [Register ("keepAwake", "()V", "GetKeepAwakeHandler")]
        public unsafe virtual void KeepAwake ()
        {
            // Void call with no arguments, using the lowercase Java name keepAwake.
            _members.InstanceMethods.InvokeVirtualVoidMethod ("keepAwake.()V", this, null);
        }
#pragma warning disable 0169
        static Delegate cb_openUrl_Ljava_lang_String_;
#pragma warning restore 0169
        static Delegate GetOpenUrl_Ljava_lang_String_Handler ()
        {
            if (cb_openUrl_Ljava_lang_String_ == null)
                cb_openUrl_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_V) n_OpenUrl_Ljava_lang_String_);
            return cb_openUrl_Ljava_lang_String_;
        }

        static void n_OpenUrl_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
        {
            var __this = global::Java.Lang.Object.GetObject<global::ZALVETIA.Android.SharedSdkJava.SharedSdkJavaContext> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
            // A null Java string arrives as a null managed string and is passed to OpenUrl as is.
            var p0 = JNIEnv.GetString (native_p0, JniHandleOwnership.DoNotTransfer)!;
            __this.OpenUrl (p0);
        }

        [Register ("openUrl", "(Ljava/lang/String;)V", "GetOpenUrl_Ljava_lang_String_Handler")]
        public unsafe virtual void OpenUrl (string p0)
        {
            // A null p0 is sent as a null JNI reference, and DeleteLocalRef in finally is still
            // reached.
            IntPtr native_p0 = JNIEnv.NewString (p0);
            try {
                JniArgumentValue* __args = stackalloc JniArgumentValue [1];
                __args [0] = new JniArgumentValue (native_p0);
                _members.InstanceMethods.InvokeVirtualVoidMethod ("openUrl.(Ljava/lang/String;)V", this, __args);
            } finally {
                JNIEnv.DeleteLocalRef (native_p0);
            }
        }
#pragma warning disable 0169
        static Delegate cb_openWebView_Ljava_lang_String_Ljava_lang_String_;
#pragma warning restore 0169
        static Delegate GetOpenWebView_Ljava_lang_String_Ljava_lang_String_Handler ()
        {
            if (cb_openWebView_Ljava_lang_String_Ljava_lang_String_ == null)
                cb_openWebView_Ljava_lang_String_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPLL_V) n_OpenWebView_Ljava_lang_String_Ljava_lang_String_);
            return cb_openWebView_Ljava_lang_String_Ljava_lang_String_;
        }

        static void n_OpenWebView_Ljava_lang_String_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, IntPtr native_p1)
        {
            var __this = global::Java.Lang.Object.GetObject<global::ZALVETIA.Android.SharedSdkJava.SharedSdkJavaContext> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
            var p0 = JNIEnv.GetString (native_p0, JniHandleOwnership.DoNotTransfer)!;
            // Both strings are borrowed, so nothing here deletes the caller's references.
            var p1 = JNIEnv.GetString (native_p1, JniHandleOwnership.DoNotTransfer)!;
            __this.OpenWebView (p0, p1);
        }

        [Register ("openWebView", "(Ljava/lang/String;Ljava/lang/String;)V", "GetOpenWebView_Ljava_lang_String_Ljava_lang_String_Handler")]
        public unsafe virtual void OpenWebView (string p0, string p1)
        {
            // The Java signature takes two unlabelled strings, so p0 and p1 must keep the order
            // the Java method declares.
            IntPtr native_p0 = JNIEnv.NewString (p0);
            IntPtr native_p1 = JNIEnv.NewString (p1);
            try {
                JniArgumentValue* __args = stackalloc JniArgumentValue [2];
                __args [0] = new JniArgumentValue (native_p0);
                __args [1] = new JniArgumentValue (native_p1);
                _members.InstanceMethods.InvokeVirtualVoidMethod ("openWebView.(Ljava/lang/String;Ljava/lang/String;)V", this, __args);
            } finally {
                JNIEnv.DeleteLocalRef (native_p0);
                JNIEnv.DeleteLocalRef (native_p1);
            }
        }
#pragma warning disable 0169
        static Delegate cb_postMessage_Ljava_lang_String_;
#pragma warning restore 0169
        static Delegate GetPostMessage_Ljava_lang_String_Handler ()
        {
            if (cb_postMessage_Ljava_lang_String_ == null)
                cb_postMessage_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_V) n_PostMessage_Ljava_lang_String_);
            return cb_postMessage_Ljava_lang_String_;
        }

        static void n_PostMessage_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
        {
            var __this = global::Java.Lang.Object.GetObject<global::ZALVETIA.Android.SharedSdkJava.SharedSdkJavaContext> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
            // The message string is borrowed from the caller and passed to PostMessage unchanged.
            var p0 = JNIEnv.GetString (native_p0, JniHandleOwnership.DoNotTransfer)!;
            __this.PostMessage (p0);
        }

        [Register ("postMessage", "(Ljava/lang/String;)V", "GetPostMessage_Ljava_lang_String_Handler")]
        public unsafe virtual void PostMessage (string p0)
        {
            IntPtr native_p0 = JNIEnv.NewString (p0);
            try {
                JniArgumentValue* __args = stackalloc JniArgumentValue [1];
                __args [0] = new JniArgumentValue (native_p0);
                // The single string reference is released in finally, even if the Java call
                // throws.
                _members.InstanceMethods.InvokeVirtualVoidMethod ("postMessage.(Ljava/lang/String;)V", this, __args);
            } finally {
                JNIEnv.DeleteLocalRef (native_p0);
            }
        }
#pragma warning disable 0169
        static Delegate cb_reload;
#pragma warning restore 0169
        static Delegate GetReloadHandler ()
        {
            if (cb_reload == null)
                cb_reload = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_V) n_Reload);
            return cb_reload;
        }

        static void n_Reload (IntPtr jnienv, IntPtr native__this)
        {
            var __this = global::Java.Lang.Object.GetObject<global::ZALVETIA.Android.SharedSdkJava.SharedSdkJavaContext> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
            // Runs a managed override of Reload if one exists; otherwise this calls back into
            // Java.
            __this.Reload ();
        }

        [Register ("reload", "()V", "GetReloadHandler")]
        public unsafe virtual void Reload ()
        {
            // Void call with no arguments, using the lowercase Java name reload.
            _members.InstanceMethods.InvokeVirtualVoidMethod ("reload.()V", this, null);
        }
#pragma warning disable 0169
        static Delegate cb_requestDebugConfig_Ljava_lang_String_;
#pragma warning restore 0169
        static Delegate GetRequestDebugConfig_Ljava_lang_String_Handler ()
        {
            if (cb_requestDebugConfig_Ljava_lang_String_ == null)
                cb_requestDebugConfig_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_V) n_RequestDebugConfig_Ljava_lang_String_);
            return cb_requestDebugConfig_Ljava_lang_String_;
        }

        static void n_RequestDebugConfig_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
        {
            var __this = global::Java.Lang.Object.GetObject<global::ZALVETIA.Android.SharedSdkJava.SharedSdkJavaContext> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
            // A null Java string arrives as null and is passed to RequestDebugConfig as is.
            var p0 = JNIEnv.GetString (native_p0, JniHandleOwnership.DoNotTransfer)!;
            __this.RequestDebugConfig (p0);
        }

        [Register ("requestDebugConfig", "(Ljava/lang/String;)V", "GetRequestDebugConfig_Ljava_lang_String_Handler")]
        public unsafe virtual void RequestDebugConfig (string p0)
        {
            IntPtr native_p0 = JNIEnv.NewString (p0);
            try {
                JniArgumentValue* __args = stackalloc JniArgumentValue [1];
                __args [0] = new JniArgumentValue (native_p0);
                // Same single-string pattern as OpenUrl, with the argument reference released
                // afterwards.
                _members.InstanceMethods.InvokeVirtualVoidMethod ("requestDebugConfig.(Ljava/lang/String;)V", this, __args);
            } finally {
                JNIEnv.DeleteLocalRef (native_p0);
            }
        }
#pragma warning disable 0169
        static Delegate cb_showAlert_Ljava_lang_String_;
#pragma warning restore 0169
        static Delegate GetShowAlert_Ljava_lang_String_Handler ()
        {
            if (cb_showAlert_Ljava_lang_String_ == null)
                cb_showAlert_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_V) n_ShowAlert_Ljava_lang_String_);
            return cb_showAlert_Ljava_lang_String_;
        }

        static void n_ShowAlert_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
        {
            var __this = global::Java.Lang.Object.GetObject<global::ZALVETIA.Android.SharedSdkJava.SharedSdkJavaContext> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
            var p0 = JNIEnv.GetString (native_p0, JniHandleOwnership.DoNotTransfer)!;
            // The alert text is borrowed from the caller and passed to ShowAlert unchanged.
            __this.ShowAlert (p0);
        }

        [Register ("showAlert", "(Ljava/lang/String;)V", "GetShowAlert_Ljava_lang_String_Handler")]
        public unsafe virtual void ShowAlert (string p0)
        {
            IntPtr native_p0 = JNIEnv.NewString (p0);
            try {
                JniArgumentValue* __args = stackalloc JniArgumentValue [1];
                __args [0] = new JniArgumentValue (native_p0);
                // The text's local reference lives only for this call and is deleted in finally.
                _members.InstanceMethods.InvokeVirtualVoidMethod ("showAlert.(Ljava/lang/String;)V", this, __args);
            } finally {
                JNIEnv.DeleteLocalRef (native_p0);
            }
        }
#pragma warning disable 0169
        static Delegate cb_showInput_I;
#pragma warning restore 0169
        static Delegate GetShowInput_IHandler ()
        {
            if (cb_showInput_I == null)
                cb_showInput_I = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPI_V) n_ShowInput_I);
            return cb_showInput_I;
        }

        static void n_ShowInput_I (IntPtr jnienv, IntPtr native__this, int p0)
        {
            var __this = global::Java.Lang.Object.GetObject<global::ZALVETIA.Android.SharedSdkJava.SharedSdkJavaContext> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
            // The int p0 is passed through unchanged to a managed override or to the base.
            __this.ShowInput (p0);
        }

        [Register ("showInput", "(I)V", "GetShowInput_IHandler")]
        public unsafe virtual void ShowInput (int p0)
        {
            var native_p0 = p0;
            JniArgumentValue* __args = stackalloc JniArgumentValue [1];
            __args [0] = new JniArgumentValue (native_p0);
            // The encoded name and signature must match the Register attribute above. A mismatch
            // is caught only when the method lookup fails at call time, not at build time.
            _members.InstanceMethods.InvokeVirtualVoidMethod ("showInput.(I)V", this, __args);
        }
    }
}
