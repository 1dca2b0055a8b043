/*
 * Exposes the Java activity com/vungle/warren/ui/VungleActivity to managed code as an Android
 * Activity that also serves as a MediaPlayer error and prepared listener and as an IAdView. Most
 * overridable members come in three parts: a cached delegate, a static n_ callback that Java
 * invokes, and the managed member. The n_ callback forwards to the managed member. The managed
 * member calls the Java method virtually for this exact type, or non-virtually on ThresholdClass
 * for a subclass. Class and method IDs are resolved on first use and kept in static fields shared
 * by all instances. The Error and Next events share one Java listener, installed through the
 * static SetEventListener.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace Com.Vungle.Warren.UI {
	[global::Android.Runtime.Register ("com/vungle/warren/ui/VungleActivity", DoNotGenerateAcw=true)]
	public class VungleActivity : Android.App.Activity, Android.Media.MediaPlayer.IOnErrorListener, Android.Media.MediaPlayer.IOnPreparedListener, IAdView {
		/// <summary>
		/// Equals 9 divided by 16 exactly. It is protected, so only this class and its subclasses
		/// can read it.
		/// </summary>
		[Register ("NINE_BY_SIXTEEN_ASPECT_RATIO")]
		protected const double NineBySixteenAspectRatio = 0.5625;

		/// <summary>
		/// Registered under the Java field name PLACEMENT_EXTRA. Because it is a const, its value
		/// is compiled into every caller that uses it.
		/// </summary>
		[Register ("PLACEMENT_EXTRA")]
		public const string PlacementExtra = "placement";

		/// <summary>
		/// Caches the Java class reference after the first FindClass. Every static ID lookup below
		/// goes through class_ref, so all of them share this one reference.
		/// </summary>
		internal static IntPtr java_class_handle;
		internal static IntPtr class_ref {
			get {
				return JNIEnv.FindClass ("com/vungle/warren/ui/VungleActivity", ref java_class_handle);
			}
		}

		/// <summary>
		/// Each instance member compares GetType() with ThresholdType. When they differ, a managed
		/// subclass is running, and the call targets this Java class non-virtually. That way an
		/// override that calls base reaches the Java code instead of recursing into itself.
		/// </summary>
		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		protected override global::System.Type ThresholdType {
			get { return typeof (VungleActivity); }
		}

		/// <summary>
		/// Used to wrap an activity instance that Java already created; the transfer value decides
		/// whether this wrapper owns the given reference.
		/// </summary>
		protected VungleActivity (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		static IntPtr id_ctor;

		[Register (".ctor", "()V", "")]
		public VungleActivity () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// A handle that is already set means the Java side made this object first and attached
			// it, so no second Java activity may be created.
			if (Handle != IntPtr.Zero)
				return;

			// For a managed subclass, the Java peer must be of the subclass type, so it is created
			// from GetType() with the no-argument signature.
			if (GetType () != typeof (VungleActivity)) {
				SetHandle (
						JNIEnv.StartCreateInstance (GetType (), "()V"),
						JniHandleOwnership.TransferLocalRef);
				JNIEnv.FinishCreateInstance (Handle, "()V");
				return;
			}

			// The no-argument constructor ID is looked up once and shared by every later
			// construction of this exact type.
			if (id_ctor == IntPtr.Zero)
				id_ctor = JNIEnv.GetMethodID (class_ref, "<init>", "()V");
			// StartCreateInstance allocates the object, and FinishCreateInstance runs the Java
			// constructor on the handle that SetHandle just stored. That order means Handle is
			// valid before the constructor executes.
			SetHandle (
					JNIEnv.StartCreateInstance (class_ref, id_ctor),
					JniHandleOwnership.TransferLocalRef);
			JNIEnv.FinishCreateInstance (Handle, class_ref, id_ctor);
		}

		static Delegate cb_getWebsiteUrl;
#pragma warning disable 0169
		/// <summary>
		/// Builds the callback delegate on first request and keeps it, so Java always gets the same
		/// delegate for getWebsiteUrl.
		/// </summary>
		static Delegate GetGetWebsiteUrlHandler ()
		{
			if (cb_getWebsiteUrl == null)
				cb_getWebsiteUrl = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetWebsiteUrl);
			return cb_getWebsiteUrl;
		}

		/// <summary>
		/// Java calls this to read the URL from a possibly overridden managed property. The .NET
		/// string is copied into a new Java string whose local reference is returned to the Java
		/// caller.
		/// </summary>
		static IntPtr n_GetWebsiteUrl (IntPtr jnienv, IntPtr native__this)
		{
			var __this = global::Java.Lang.Object.GetObject<VungleActivity> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.NewString (__this.WebsiteUrl);
		}
#pragma warning restore 0169

		static IntPtr id_getWebsiteUrl;
		/// <summary>
		/// The getter's result comes back as a local reference. GetString with TransferLocalRef
		/// converts it to a .NET string and releases that reference.
		/// </summary>
		public virtual unsafe string WebsiteUrl {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.ui']/class[@name='VungleActivity']/method[@name='getWebsiteUrl' and count(parameter)=0]"
			[Register ("getWebsiteUrl", "()Ljava/lang/String;", "GetGetWebsiteUrlHandler")]
			get {
				if (id_getWebsiteUrl == IntPtr.Zero)
					id_getWebsiteUrl = JNIEnv.GetMethodID (class_ref, "getWebsiteUrl", "()Ljava/lang/String;");
				if (GetType () == ThresholdType)
					return JNIEnv.GetString (JNIEnv.CallObjectMethod  (Handle, id_getWebsiteUrl), JniHandleOwnership.TransferLocalRef);
				else
					return JNIEnv.GetString (JNIEnv.CallNonvirtualObjectMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getWebsiteUrl", "()Ljava/lang/String;")), JniHandleOwnership.TransferLocalRef);
			}
		}

		static Delegate cb_canRotate;
#pragma warning disable 0169
		/// <summary>
		/// The cached delegate for canRotate. Like the other handlers, it is built only once.
		/// </summary>
		static Delegate GetCanRotateHandler ()
		{
			if (cb_canRotate == null)
				cb_canRotate = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, bool>) n_CanRotate);
			return cb_canRotate;
		}

		/// <summary>
		/// Forwards Java's canRotate call to the managed member, so a subclass override decides the
		/// returned boolean.
		/// </summary>
		static bool n_CanRotate (IntPtr jnienv, IntPtr native__this)
		{
			var __this = global::Java.Lang.Object.GetObject<VungleActivity> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return __this.CanRotate ();
		}
#pragma warning restore 0169

		static IntPtr id_canRotate;
		/// <summary>
		/// Protected, so only subclasses can call or override it. It reads the Java boolean
		/// directly, with no object conversion.
		/// </summary>
		[Register ("canRotate", "()Z", "GetCanRotateHandler")]
		protected virtual unsafe bool CanRotate ()
		{
			if (id_canRotate == IntPtr.Zero)
				id_canRotate = JNIEnv.GetMethodID (class_ref, "canRotate", "()Z");
			if (GetType () == ThresholdType)
				return JNIEnv.CallBooleanMethod (Handle, id_canRotate);
			else
				return JNIEnv.CallNonvirtualBooleanMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "canRotate", "()Z"));
		}

		static Delegate cb_close;
#pragma warning disable 0169
		static Delegate GetCloseHandler ()
		{
			if (cb_close == null)
				cb_close = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_Close);
			return cb_close;
		}

		/// <summary>
		/// Java calls this when close runs, and it forwards to the managed Close, so an override in
		/// a subclass takes effect.
		/// </summary>
		static void n_Close (IntPtr jnienv, IntPtr native__this)
		{
			var __this = global::Java.Lang.Object.GetObject<VungleActivity> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.Close ();
		}
#pragma warning restore 0169

		static IntPtr id_close;
		/// <summary>
		/// Takes no arguments, so no argument array is built; only the virtual or non-virtual
		/// choice applies.
		/// </summary>
		[Register ("close", "()V", "GetCloseHandler")]
		public virtual unsafe void Close ()
		{
			if (id_close == IntPtr.Zero)
				id_close = JNIEnv.GetMethodID (class_ref, "close", "()V");
			if (GetType () == ThresholdType)
				JNIEnv.CallVoidMethod  (Handle, id_close);
			else
				JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "close", "()V"));
		}

		static Delegate cb_onError_Landroid_media_MediaPlayer_II;
#pragma warning disable 0169
		static Delegate GetOnError_Landroid_media_MediaPlayer_IIHandler ()
		{
			if (cb_onError_Landroid_media_MediaPlayer_II == null)
				cb_onError_Landroid_media_MediaPlayer_II = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, int, int, bool>) n_OnError_Landroid_media_MediaPlayer_II);
			return cb_onError_Landroid_media_MediaPlayer_II;
		}

		/// <summary>
		/// Java calls this as the MediaPlayer error listener. The int code is cast to MediaError
		/// without a range check, so a code missing from the enum still passes through as its
		/// number. extra stays a plain int. The boolean result goes back to the Java caller.
		/// </summary>
		static bool n_OnError_Landroid_media_MediaPlayer_II (IntPtr jnienv, IntPtr native__this, IntPtr native_mediaPlayer, int native_what, int extra)
		{
			var __this = global::Java.Lang.Object.GetObject<VungleActivity> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Android.Media.MediaPlayer mediaPlayer = global::Java.Lang.Object.GetObject<global::Android.Media.MediaPlayer> (native_mediaPlayer, JniHandleOwnership.DoNotTransfer);
			global::Android.Media.MediaError what = (global::Android.Media.MediaError) native_what;
			bool __ret = __this.OnError (mediaPlayer, what, extra);
			return __ret;
		}
#pragma warning restore 0169

		static IntPtr id_onError_Landroid_media_MediaPlayer_II;
		/// <summary>
		/// The reverse of the callback: the MediaError value is cast back to int so it matches the
		/// II part of the JNI signature.
		/// </summary>
		[Register ("onError", "(Landroid/media/MediaPlayer;II)Z", "GetOnError_Landroid_media_MediaPlayer_IIHandler")]
		public virtual unsafe bool OnError (global::Android.Media.MediaPlayer mediaPlayer, [global::Android.Runtime.GeneratedEnum] global::Android.Media.MediaError what, int extra)
		{
			if (id_onError_Landroid_media_MediaPlayer_II == IntPtr.Zero)
				id_onError_Landroid_media_MediaPlayer_II = JNIEnv.GetMethodID (class_ref, "onError", "(Landroid/media/MediaPlayer;II)Z");
			// Argument order must follow the signature (Landroid/media/MediaPlayer;II)Z: player,
			// then the error code, then extra.
			JValue* __args = stackalloc JValue [3];
			__args [0] = new JValue (mediaPlayer);
			__args [1] = new JValue ((int) what);
			__args [2] = new JValue (extra);
			bool __ret;
			if (GetType () == ThresholdType)
				__ret = JNIEnv.CallBooleanMethod  (Handle, id_onError_Landroid_media_MediaPlayer_II, __args);
			else
				__ret = JNIEnv.CallNonvirtualBooleanMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "onError", "(Landroid/media/MediaPlayer;II)Z"), __args);
			return __ret;
		}

		static Delegate cb_onPrepared_Landroid_media_MediaPlayer_;
#pragma warning disable 0169
		static Delegate GetOnPrepared_Landroid_media_MediaPlayer_Handler ()
		{
			if (cb_onPrepared_Landroid_media_MediaPlayer_ == null)
				cb_onPrepared_Landroid_media_MediaPlayer_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_OnPrepared_Landroid_media_MediaPlayer_);
			return cb_onPrepared_Landroid_media_MediaPlayer_;
		}

		/// <summary>
		/// Java calls this as the MediaPlayer prepared listener. The player reference stays owned
		/// by the caller (DoNotTransfer), and the wrapper is handed to OnPrepared.
		/// </summary>
		static void n_OnPrepared_Landroid_media_MediaPlayer_ (IntPtr jnienv, IntPtr native__this, IntPtr native_mp)
		{
			var __this = global::Java.Lang.Object.GetObject<VungleActivity> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Android.Media.MediaPlayer mp = global::Java.Lang.Object.GetObject<global::Android.Media.MediaPlayer> (native_mp, JniHandleOwnership.DoNotTransfer);
			__this.OnPrepared (mp);
		}
#pragma warning restore 0169

		static IntPtr id_onPrepared_Landroid_media_MediaPlayer_;
		/// <summary>
		/// The player is passed as an object JValue, so no local reference is created here and
		/// nothing needs freeing afterwards.
		/// </summary>
		[Register ("onPrepared", "(Landroid/media/MediaPlayer;)V", "GetOnPrepared_Landroid_media_MediaPlayer_Handler")]
		public virtual unsafe void OnPrepared (global::Android.Media.MediaPlayer mp)
		{
			if (id_onPrepared_Landroid_media_MediaPlayer_ == IntPtr.Zero)
				id_onPrepared_Landroid_media_MediaPlayer_ = JNIEnv.GetMethodID (class_ref, "onPrepared", "(Landroid/media/MediaPlayer;)V");
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (mp);
			if (GetType () == ThresholdType)
				JNIEnv.CallVoidMethod  (Handle, id_onPrepared_Landroid_media_MediaPlayer_, __args);
			else
				JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "onPrepared", "(Landroid/media/MediaPlayer;)V"), __args);
		}

		static Delegate cb_open_Ljava_lang_String_;
#pragma warning disable 0169
		static Delegate GetOpen_Ljava_lang_String_Handler ()
		{
			if (cb_open_Ljava_lang_String_ == null)
				cb_open_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_Open_Ljava_lang_String_);
			return cb_open_Ljava_lang_String_;
		}

		/// <summary>
		/// Copies the Java URL string into a .NET string without taking over its reference, then
		/// lets the managed Open, or its override, handle it.
		/// </summary>
		static void n_Open_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_url)
		{
			var __this = global::Java.Lang.Object.GetObject<VungleActivity> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			string url = JNIEnv.GetString (native_url, JniHandleOwnership.DoNotTransfer);
			__this.Open (url);
		}
#pragma warning restore 0169

		static IntPtr id_open_Ljava_lang_String_;
		[Register ("open", "(Ljava/lang/String;)V", "GetOpen_Ljava_lang_String_Handler")]
		public virtual unsafe void Open (string url)
		{
			if (id_open_Ljava_lang_String_ == IntPtr.Zero)
				id_open_Ljava_lang_String_ = JNIEnv.GetMethodID (class_ref, "open", "(Ljava/lang/String;)V");
			// The URL becomes a Java string local reference, which the finally block deletes even
			// if the call throws.
			IntPtr native_url = JNIEnv.NewString (url);
			try {
				JValue* __args = stackalloc JValue [1];
				__args [0] = new JValue (native_url);
				if (GetType () == ThresholdType)
					JNIEnv.CallVoidMethod  (Handle, id_open_Ljava_lang_String_, __args);
				else
					JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "open", "(Ljava/lang/String;)V"), __args);
			} finally {
				JNIEnv.DeleteLocalRef (native_url);
			}
		}

		static Delegate cb_playVideo_Landroid_net_Uri_Z;
#pragma warning disable 0169
		static Delegate GetPlayVideo_Landroid_net_Uri_ZHandler ()
		{
			if (cb_playVideo_Landroid_net_Uri_Z == null)
				cb_playVideo_Landroid_net_Uri_Z = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr, bool>) n_PlayVideo_Landroid_net_Uri_Z);
			return cb_playVideo_Landroid_net_Uri_Z;
		}

		/// <summary>
		/// Receives the URI and the startMuted flag from Java. The URI is wrapped without taking
		/// ownership before PlayVideo is called.
		/// </summary>
		static void n_PlayVideo_Landroid_net_Uri_Z (IntPtr jnienv, IntPtr native__this, IntPtr native_uri, bool startMuted)
		{
			var __this = global::Java.Lang.Object.GetObject<VungleActivity> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Android.Net.Uri uri = global::Java.Lang.Object.GetObject<global::Android.Net.Uri> (native_uri, JniHandleOwnership.DoNotTransfer);
			__this.PlayVideo (uri, startMuted);
		}
#pragma warning restore 0169

		static IntPtr id_playVideo_Landroid_net_Uri_Z;
		[Register ("playVideo", "(Landroid/net/Uri;Z)V", "GetPlayVideo_Landroid_net_Uri_ZHandler")]
		public virtual unsafe void PlayVideo (global::Android.Net.Uri uri, bool startMuted)
		{
			if (id_playVideo_Landroid_net_Uri_Z == IntPtr.Zero)
				id_playVideo_Landroid_net_Uri_Z = JNIEnv.GetMethodID (class_ref, "playVideo", "(Landroid/net/Uri;Z)V");
			// Two arguments in signature order (Landroid/net/Uri;Z): the URI object, then the
			// boolean.
			JValue* __args = stackalloc JValue [2];
			__args [0] = new JValue (uri);
			__args [1] = new JValue (startMuted);
			if (GetType () == ThresholdType)
				JNIEnv.CallVoidMethod  (Handle, id_playVideo_Landroid_net_Uri_Z, __args);
			else
				JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "playVideo", "(Landroid/net/Uri;Z)V"), __args);
		}

		/// <summary>
		/// Holds the static method ID. It is looked up with GetStaticMethodID, not GetMethodID,
		/// because setEventListener belongs to the class, not to an instance.
		/// </summary>
		static IntPtr id_setEventListener_Lcom_vungle_warren_presenter_AdvertisementPresenter_EventListener_;
		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.ui']/class[@name='VungleActivity']/method[@name='setEventListener' and count(parameter)=1 and parameter[1][@type='com.vungle.warren.presenter.AdvertisementPresenter.EventListener']]"
		[Register ("setEventListener", "(Lcom/vungle/warren/presenter/AdvertisementPresenter$EventListener;)V", "")]
		public static unsafe void SetEventListener (global::Com.Vungle.Warren.Presenter.IAdvertisementPresenterEventListener listener)
		{
			// No ThresholdType branch here: a static method is not dispatched on an instance, so
			// there is nothing to override.
			if (id_setEventListener_Lcom_vungle_warren_presenter_AdvertisementPresenter_EventListener_ == IntPtr.Zero)
				id_setEventListener_Lcom_vungle_warren_presenter_AdvertisementPresenter_EventListener_ = JNIEnv.GetStaticMethodID (class_ref, "setEventListener", "(Lcom/vungle/warren/presenter/AdvertisementPresenter$EventListener;)V");
			JValue* __args = stackalloc JValue [1];
			// The remove accessors of Error and Next pass null here to clear the Java listener.
			__args [0] = new JValue (listener);
			JNIEnv.CallStaticVoidMethod  (class_ref, id_setEventListener_Lcom_vungle_warren_presenter_AdvertisementPresenter_EventListener_, __args);
		}

		static Delegate cb_setOrientation_I;
#pragma warning disable 0169
		static Delegate GetSetOrientation_IHandler ()
		{
			if (cb_setOrientation_I == null)
				cb_setOrientation_I = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, int>) n_SetOrientation_I);
			return cb_setOrientation_I;
		}

		/// <summary>
		/// Forwards the orientation as a raw int; no enum conversion happens on either side.
		/// </summary>
		static void n_SetOrientation_I (IntPtr jnienv, IntPtr native__this, int orientation)
		{
			var __this = global::Java.Lang.Object.GetObject<VungleActivity> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.SetOrientation (orientation);
		}
#pragma warning restore 0169

		static IntPtr id_setOrientation_I;
		[Register ("setOrientation", "(I)V", "GetSetOrientation_IHandler")]
		public virtual unsafe void SetOrientation (int orientation)
		{
			if (id_setOrientation_I == IntPtr.Zero)
				id_setOrientation_I = JNIEnv.GetMethodID (class_ref, "setOrientation", "(I)V");
			// A single int argument matching the (I)V signature.
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (orientation);
			if (GetType () == ThresholdType)
				JNIEnv.CallVoidMethod  (Handle, id_setOrientation_I, __args);
			else
				JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "setOrientation", "(I)V"), __args);
		}

		static Delegate cb_setVisibility_Z;
#pragma warning disable 0169
		static Delegate GetSetVisibility_ZHandler ()
		{
			if (cb_setVisibility_Z == null)
				cb_setVisibility_Z = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, bool>) n_SetVisibility_Z);
			return cb_setVisibility_Z;
		}

		/// <summary>
		/// Java calls this with a plain boolean, which is forwarded as is to SetVisibility.
		/// </summary>
		static void n_SetVisibility_Z (IntPtr jnienv, IntPtr native__this, bool isVisible)
		{
			var __this = global::Java.Lang.Object.GetObject<VungleActivity> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.SetVisibility (isVisible);
		}
#pragma warning restore 0169

		static IntPtr id_setVisibility_Z;
		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.ui']/class[@name='VungleActivity']/method[@name='setVisibility' and count(parameter)=1 and parameter[1][@type='boolean']]"
		[Register ("setVisibility", "(Z)V", "GetSetVisibility_ZHandler")]
		public virtual unsafe void SetVisibility (bool isVisible)
		{
			if (id_setVisibility_Z == IntPtr.Zero)
				id_setVisibility_Z = JNIEnv.GetMethodID (class_ref, "setVisibility", "(Z)V");
			// A single boolean argument matching the (Z)V signature.
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (isVisible);
			if (GetType () == ThresholdType)
				JNIEnv.CallVoidMethod  (Handle, id_setVisibility_Z, __args);
			else
				JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "setVisibility", "(Z)V"), __args);
		}

		static Delegate cb_showCTAOverlay_ZZI;
#pragma warning disable 0169
		static Delegate GetShowCTAOverlay_ZZIHandler ()
		{
			if (cb_showCTAOverlay_ZZI == null)
				cb_showCTAOverlay_ZZI = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, bool, bool, int>) n_ShowCTAOverlay_ZZI);
			return cb_showCTAOverlay_ZZI;
		}

		/// <summary>
		/// Keeps the Java argument order: clickEnabled, then enabled, then size.
		/// </summary>
		static void n_ShowCTAOverlay_ZZI (IntPtr jnienv, IntPtr native__this, bool clickEnabled, bool enabled, int size)
		{
			var __this = global::Java.Lang.Object.GetObject<VungleActivity> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.ShowCTAOverlay (clickEnabled, enabled, size);
		}
#pragma warning restore 0169

		static IntPtr id_showCTAOverlay_ZZI;
		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.ui']/class[@name='VungleActivity']/method[@name='showCTAOverlay' and count(parameter)=3 and parameter[1][@type='boolean'] and parameter[2][@type='boolean'] and parameter[3][@type='int']]"
		[Register ("showCTAOverlay", "(ZZI)V", "GetShowCTAOverlay_ZZIHandler")]
		public virtual unsafe void ShowCTAOverlay (bool clickEnabled, bool enabled, int size)
		{
			if (id_showCTAOverlay_ZZI == IntPtr.Zero)
				id_showCTAOverlay_ZZI = JNIEnv.GetMethodID (class_ref, "showCTAOverlay", "(ZZI)V");
			// Argument order must match (ZZI)V. Swapping the two booleans would still compile but
			// would pass the wrong flags.
			JValue* __args = stackalloc JValue [3];
			__args [0] = new JValue (clickEnabled);
			__args [1] = new JValue (enabled);
			__args [2] = new JValue (size);
			if (GetType () == ThresholdType)
				JNIEnv.CallVoidMethod  (Handle, id_showCTAOverlay_ZZI, __args);
			else
				JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "showCTAOverlay", "(ZZI)V"), __args);
		}

		static Delegate cb_showCloseButton;
#pragma warning disable 0169
		static Delegate GetShowCloseButtonHandler ()
		{
			if (cb_showCloseButton == null)
				cb_showCloseButton = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_ShowCloseButton);
			return cb_showCloseButton;
		}

		/// <summary>
		/// Java calls this when showCloseButton runs, and it forwards to the managed
		/// ShowCloseButton, so a subclass override takes effect.
		/// </summary>
		static void n_ShowCloseButton (IntPtr jnienv, IntPtr native__this)
		{
			var __this = global::Java.Lang.Object.GetObject<VungleActivity> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.ShowCloseButton ();
		}
#pragma warning restore 0169

		static IntPtr id_showCloseButton;
		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.ui']/class[@name='VungleActivity']/method[@name='showCloseButton' and count(parameter)=0]"
		[Register ("showCloseButton", "()V", "GetShowCloseButtonHandler")]
		public virtual unsafe void ShowCloseButton ()
		{
			if (id_showCloseButton == IntPtr.Zero)
				id_showCloseButton = JNIEnv.GetMethodID (class_ref, "showCloseButton", "()V");
			if (GetType () == ThresholdType)
				JNIEnv.CallVoidMethod  (Handle, id_showCloseButton);
			else
				JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "showCloseButton", "()V"));
		}

		static Delegate cb_showDialog_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Landroid_content_DialogInterface_OnClickListener_;
#pragma warning disable 0169
		static Delegate GetShowDialog_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Landroid_content_DialogInterface_OnClickListener_Handler ()
		{
			if (cb_showDialog_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Landroid_content_DialogInterface_OnClickListener_ == null)
				cb_showDialog_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Landroid_content_DialogInterface_OnClickListener_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr, IntPtr, IntPtr, IntPtr, IntPtr>) n_ShowDialog_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Landroid_content_DialogInterface_OnClickListener_);
			return cb_showDialog_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Landroid_content_DialogInterface_OnClickListener_;
		}

		/// <summary>
		/// Converts the four Java strings to .NET strings and wraps the click listener, all without
		/// taking over Java's references, then calls ShowDialog.
		/// </summary>
		static void n_ShowDialog_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Landroid_content_DialogInterface_OnClickListener_ (IntPtr jnienv, IntPtr native__this, IntPtr native_dialogTitle, IntPtr native_dialogBody, IntPtr native_dialogContinue, IntPtr native_dialogClose, IntPtr native_responseListener)
		{
			var __this = global::Java.Lang.Object.GetObject<VungleActivity> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			string dialogTitle = JNIEnv.GetString (native_dialogTitle, JniHandleOwnership.DoNotTransfer);
			string dialogBody = JNIEnv.GetString (native_dialogBody, JniHandleOwnership.DoNotTransfer);
			string dialogContinue = JNIEnv.GetString (native_dialogContinue, JniHandleOwnership.DoNotTransfer);
			string dialogClose = JNIEnv.GetString (native_dialogClose, JniHandleOwnership.DoNotTransfer);
			global::Android.Content.IDialogInterfaceOnClickListener responseListener = global::Java.Lang.Object.GetObject<global::Android.Content.IDialogInterfaceOnClickListener> (native_responseListener, JniHandleOwnership.DoNotTransfer);
			__this.ShowDialog (dialogTitle, dialogBody, dialogContinue, dialogClose, responseListener);
		}
#pragma warning restore 0169

		static IntPtr id_showDialog_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Landroid_content_DialogInterface_OnClickListener_;
		[Register ("showDialog", "(Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;Landroid/content/DialogInterface$OnClickListener;)V", "GetShowDialog_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Landroid_content_DialogInterface_OnClickListener_Handler")]
		public virtual unsafe void ShowDialog (string dialogTitle, string dialogBody, string dialogContinue, string dialogClose, global::Android.Content.IDialogInterfaceOnClickListener responseListener)
		{
			if (id_showDialog_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Landroid_content_DialogInterface_OnClickListener_ == IntPtr.Zero)
				id_showDialog_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Landroid_content_DialogInterface_OnClickListener_ = JNIEnv.GetMethodID (class_ref, "showDialog", "(Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;Landroid/content/DialogInterface$OnClickListener;)V");
			// All four strings become Java local references before the call. The finally block
			// releases each one.
			IntPtr native_dialogTitle = JNIEnv.NewString (dialogTitle);
			IntPtr native_dialogBody = JNIEnv.NewString (dialogBody);
			IntPtr native_dialogContinue = JNIEnv.NewString (dialogContinue);
			IntPtr native_dialogClose = JNIEnv.NewString (dialogClose);
			try {
				JValue* __args = stackalloc JValue [5];
				__args [0] = new JValue (native_dialogTitle);
				__args [1] = new JValue (native_dialogBody);
				__args [2] = new JValue (native_dialogContinue);
				__args [3] = new JValue (native_dialogClose);
				// The listener is passed as an object JValue rather than a new local reference, so
				// only the four strings need deleting afterwards.
				__args [4] = new JValue (responseListener);
				if (GetType () == ThresholdType)
					JNIEnv.CallVoidMethod  (Handle, id_showDialog_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Landroid_content_DialogInterface_OnClickListener_, __args);
				else
					JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "showDialog", "(Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;Landroid/content/DialogInterface$OnClickListener;)V"), __args);
			} finally {
				JNIEnv.DeleteLocalRef (native_dialogTitle);
				JNIEnv.DeleteLocalRef (native_dialogBody);
				JNIEnv.DeleteLocalRef (native_dialogContinue);
				JNIEnv.DeleteLocalRef (native_dialogClose);
			}
		}

		static Delegate cb_showWebsite_Ljava_lang_String_;
#pragma warning disable 0169
		static Delegate GetShowWebsite_Ljava_lang_String_Handler ()
		{
			if (cb_showWebsite_Ljava_lang_String_ == null)
				cb_showWebsite_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_ShowWebsite_Ljava_lang_String_);
			return cb_showWebsite_Ljava_lang_String_;
		}

		/// <summary>
		/// Copies the URL from Java and forwards it to ShowWebsite, so an override in a subclass
		/// can handle it.
		/// </summary>
		static void n_ShowWebsite_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_url)
		{
			var __this = global::Java.Lang.Object.GetObject<VungleActivity> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			string url = JNIEnv.GetString (native_url, JniHandleOwnership.DoNotTransfer);
			__this.ShowWebsite (url);
		}
#pragma warning restore 0169

		static IntPtr id_showWebsite_Ljava_lang_String_;
		[Register ("showWebsite", "(Ljava/lang/String;)V", "GetShowWebsite_Ljava_lang_String_Handler")]
		public virtual unsafe void ShowWebsite (string url)
		{
			if (id_showWebsite_Ljava_lang_String_ == IntPtr.Zero)
				id_showWebsite_Ljava_lang_String_ = JNIEnv.GetMethodID (class_ref, "showWebsite", "(Ljava/lang/String;)V");
			// A local string reference for the call, deleted in the finally block on both return
			// and exception.
			IntPtr native_url = JNIEnv.NewString (url);
			try {
				JValue* __args = stackalloc JValue [1];
				__args [0] = new JValue (native_url);
				if (GetType () == ThresholdType)
					JNIEnv.CallVoidMethod  (Handle, id_showWebsite_Ljava_lang_String_, __args);
				else
					JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "showWebsite", "(Ljava/lang/String;)V"), __args);
			} finally {
				JNIEnv.DeleteLocalRef (native_url);
			}
		}

		static Delegate cb_updateWindow_Z;
#pragma warning disable 0169
		static Delegate GetUpdateWindow_ZHandler ()
		{
			if (cb_updateWindow_Z == null)
				cb_updateWindow_Z = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, bool>) n_UpdateWindow_Z);
			return cb_updateWindow_Z;
		}

		/// <summary>
		/// Forwards the isFlexView flag from Java unchanged to UpdateWindow.
		/// </summary>
		static void n_UpdateWindow_Z (IntPtr jnienv, IntPtr native__this, bool isFlexView)
		{
			var __this = global::Java.Lang.Object.GetObject<VungleActivity> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.UpdateWindow (isFlexView);
		}
#pragma warning restore 0169

		static IntPtr id_updateWindow_Z;
		[Register ("updateWindow", "(Z)V", "GetUpdateWindow_ZHandler")]
		public virtual unsafe void UpdateWindow (bool isFlexView)
		{
			if (id_updateWindow_Z == IntPtr.Zero)
				id_updateWindow_Z = JNIEnv.GetMethodID (class_ref, "updateWindow", "(Z)V");
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (isFlexView);
			if (GetType () == ThresholdType)
				JNIEnv.CallVoidMethod  (Handle, id_updateWindow_Z, __args);
			else
				JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "updateWindow", "(Z)V"), __args);
		}

#pragma warning disable 0649
		/// <summary>
		/// Weakly holds the single listener implementor that both Error and Next share, so this
		/// field by itself does not keep the implementor alive.
		/// </summary>
		WeakReference weak_implementor_SetEventListener;

		// Metadata.xml XPath interface reference: path="/api/package[@name='com.vungle.warren.ui']/class[@name='VungleActivity']/method[@name='setEventListener' and count(parameter)=1 and parameter[1][@type='com.vungle.warren.presenter.AdvertisementPresenter.EventListener']]"
		public event global::System.EventHandler<global::Com.Vungle.Warren.Presenter.ErrorEventArgs> Error {
			add {
				// EventHelper reuses the implementor if it is still alive. Otherwise it builds one
				// with the factory method and installs it through SetEventListener. It then adds
				// this handler to the implementor's OnErrorHandler.
				global::Java.Interop.EventHelper.AddEventHandler<global::Com.Vungle.Warren.Presenter.IAdvertisementPresenterEventListener, global::Com.Vungle.Warren.Presenter.IAdvertisementPresenterEventListenerImplementor> (ref weak_implementor_SetEventListener, __CreateIAdvertisementPresenterEventListenerImplementor, SetEventListener,  __h => __h.OnErrorHandler += value);
			}
			remove {
				// Detaches the handler. When __IsEmpty reports that the shared implementor has no
				// handlers left, the Java listener is cleared with SetEventListener(null).
				global::Java.Interop.EventHelper.RemoveEventHandler<global::Com.Vungle.Warren.Presenter.IAdvertisementPresenterEventListener, global::Com.Vungle.Warren.Presenter.IAdvertisementPresenterEventListenerImplementor> (ref weak_implementor_SetEventListener, global::Com.Vungle.Warren.Presenter.IAdvertisementPresenterEventListenerImplementor.__IsEmpty, __v => SetEventListener (null), __h => __h.OnErrorHandler -= value);
			}
		}

		// Metadata.xml XPath interface reference: path="/api/package[@name='com.vungle.warren.ui']/class[@name='VungleActivity']/method[@name='setEventListener' and count(parameter)=1 and parameter[1][@type='com.vungle.warren.presenter.AdvertisementPresenter.EventListener']]"
		public event global::System.EventHandler<global::Com.Vungle.Warren.Presenter.NextEventArgs> Next {
			add {
				// Same shared implementor as Error, so subscribing to Next does not install a
				// second Java listener; the handler joins OnNextHandler.
				global::Java.Interop.EventHelper.AddEventHandler<global::Com.Vungle.Warren.Presenter.IAdvertisementPresenterEventListener, global::Com.Vungle.Warren.Presenter.IAdvertisementPresenterEventListenerImplementor> (ref weak_implementor_SetEventListener, __CreateIAdvertisementPresenterEventListenerImplementor, SetEventListener,  __h => __h.OnNextHandler += value);
			}
			remove {
				// Removing a Next handler goes through the same emptiness check as Error before
				// the Java listener is cleared.
				global::Java.Interop.EventHelper.RemoveEventHandler<global::Com.Vungle.Warren.Presenter.IAdvertisementPresenterEventListener, global::Com.Vungle.Warren.Presenter.IAdvertisementPresenterEventListenerImplementor> (ref weak_implementor_SetEventListener, global::Com.Vungle.Warren.Presenter.IAdvertisementPresenterEventListenerImplementor.__IsEmpty, __v => SetEventListener (null), __h => __h.OnNextHandler -= value);
			}
		}
#pragma warning restore 0649

		// Metadata.xml XPath interface reference: path="/api/package[@name='com.vungle.warren.ui']/class[@name='VungleActivity']/method[@name='setEventListener' and count(parameter)=1 and parameter[1][@type='com.vungle.warren.presenter.AdvertisementPresenter.EventListener']]"
		Com.Vungle.Warren.Presenter.IAdvertisementPresenterEventListenerImplementor __CreateIAdvertisementPresenterEventListenerImplementor ()
		{
			// The add accessors pass this method as the factory, so a new implementor is built for
			// this activity whenever no live one is held.
			return new Com.Vungle.Warren.Presenter.IAdvertisementPresenterEventListenerImplementor (this);
		}
	}
}
