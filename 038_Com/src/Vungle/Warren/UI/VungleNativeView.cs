/*
 * Wraps a Java WebView subclass so C# code can create it, call its Java methods and override them.
 * Each wrapped Java method comes as a pair: a public virtual C# member that calls Java through a
 * cached JNI method ID, and a static n_ callback, reached through a lazily built delegate, that
 * Java uses to reach a C# override. Each wrapped member compares GetType() with ThresholdType. For
 * this exact type it makes a normal virtual Java call. For a C# subclass it calls this class's
 * Java implementation non-virtually, so an override that calls base does not loop back into
 * itself. The class reference, method IDs and delegates are static, shared by all instances and
 * filled on first use. String arguments become Java local references that finally blocks delete.
 */
using System;
using Android.Runtime;

#pragma warning disable 1591

namespace Com.Vungle.Warren.UI
{
	/// <summary>
	/// The attribute ties this type to the named Java class, and DoNotGenerateAcw=true means no
	/// Java callable wrapper is produced for it, because the Java class already exists.
	/// </summary>
	[global::Android.Runtime.Register ("com/vungle/warren/ui/VungleNativeView", DoNotGenerateAcw=true)]
	public class VungleNativeView : global::Android.Webkit.WebView, global::Com.Vungle.Warren.IVungleNativeAd, global::Com.Vungle.Warren.UI.IAdView
	{
		/// <summary>
		/// Holds the JNI class reference shared by all instances. It stays IntPtr.Zero until
		/// class_ref is first read.
		/// </summary>
		internal static IntPtr java_class_handle;
		internal static IntPtr class_ref {
			get {
				// FindClass fills java_class_handle through the ref argument on the first call,
				// and later calls reuse it, so the lookup runs once per process.
				return JNIEnv.FindClass ("com/vungle/warren/ui/VungleNativeView", ref java_class_handle);
			}
		}

		/// <summary>
		/// The class whose Java implementations subclasses call non-virtually; every wrapped member
		/// passes it to CallNonvirtual* when GetType() is not this exact type.
		/// </summary>
		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		/// <summary>
		/// Wrapped members compare this with GetType(). For a subclass the two differ, which
		/// selects the non-virtual call path.
		/// </summary>
		protected override global::System.Type ThresholdType {
			get { return typeof (VungleNativeView); }
		}

		/// <summary>
		/// Used when a Java object already exists and only a C# wrapper is needed; transfer says
		/// whether this wrapper takes over the JNI reference or leaves it with the caller.
		/// </summary>
		protected VungleNativeView (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		/// <summary>
		/// Cached JNI ID of the four-argument Java constructor. It is looked up only when this
		/// exact type is constructed.
		/// </summary>
		static IntPtr id_ctor_Landroid_content_Context_Ljava_lang_String_Lcom_vungle_warren_DirectDownloadAdapter_Lcom_vungle_warren_presenter_AdvertisementPresenter_EventListener_;
		// Metadata.xml XPath constructor reference: path="/api/package[@name='com.vungle.warren.ui']/class[@name='VungleNativeView']/constructor[@name='VungleNativeView' and count(parameter)=4 and parameter[1][@type='android.content.Context'] and parameter[2][@type='java.lang.String'] and parameter[3][@type='com.vungle.warren.DirectDownloadAdapter'] and parameter[4][@type='com.vungle.warren.presenter.AdvertisementPresenter.EventListener']]"
		[Register (".ctor", "(Landroid/content/Context;Ljava/lang/String;Lcom/vungle/warren/DirectDownloadAdapter;Lcom/vungle/warren/presenter/AdvertisementPresenter$EventListener;)V", "")]
		public unsafe VungleNativeView (global::Android.Content.Context context, string placementID, global::Com.Vungle.Warren.DirectDownloadAdapter directDownloadAdapter, global::Com.Vungle.Warren.Presenter.IAdvertisementPresenterEventListener listener)
			: base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// A non-zero handle means a Java object is already bound to this instance, so building
			// a second one would leave the wrapper paired with two Java objects.
			if (Handle != IntPtr.Zero)
				return;

			// The C# string is copied into a new Java string local reference. The finally block
			// deletes it whether construction succeeds or throws.
			IntPtr native_placementID = JNIEnv.NewString (placementID);
			try {
				// The four slots follow the order of the JNI signature: context, placement string,
				// adapter, listener. Reordering them would pass values to the wrong Java
				// parameters.
				JValue* __args = stackalloc JValue [4];
				__args [0] = new JValue (context);
				__args [1] = new JValue (native_placementID);
				__args [2] = new JValue (directDownloadAdapter);
				__args [3] = new JValue (listener);
				// A C# subclass gets its own Java wrapper class, so creation goes by the runtime
				// type and the signature string instead of this class's cached constructor ID.
				if (GetType () != typeof (VungleNativeView)) {
					// TransferLocalRef lets SetHandle take over the local reference that
					// StartCreateInstance returned. After that, Handle refers to the new Java
					// object.
					SetHandle (
						JNIEnv.StartCreateInstance (GetType (), "(Landroid/content/Context;Ljava/lang/String;Lcom/vungle/warren/DirectDownloadAdapter;Lcom/vungle/warren/presenter/AdvertisementPresenter$EventListener;)V", __args),
						JniHandleOwnership.TransferLocalRef);
					// Creation is split so that SetHandle binds this C# instance before the Java
					// constructor runs, and FinishCreateInstance then invokes that constructor
					// with the same arguments.
					JNIEnv.FinishCreateInstance (Handle, "(Landroid/content/Context;Ljava/lang/String;Lcom/vungle/warren/DirectDownloadAdapter;Lcom/vungle/warren/presenter/AdvertisementPresenter$EventListener;)V", __args);
					// Returns early so the exact-type path below does not build a second Java
					// object.
					return;
				}

				// Lazy lookup of the constructor ID. Two threads racing here both store the same
				// ID, so the race does no harm.
				if (id_ctor_Landroid_content_Context_Ljava_lang_String_Lcom_vungle_warren_DirectDownloadAdapter_Lcom_vungle_warren_presenter_AdvertisementPresenter_EventListener_ == IntPtr.Zero)
					id_ctor_Landroid_content_Context_Ljava_lang_String_Lcom_vungle_warren_DirectDownloadAdapter_Lcom_vungle_warren_presenter_AdvertisementPresenter_EventListener_ = JNIEnv.GetMethodID (class_ref, "<init>", "(Landroid/content/Context;Ljava/lang/String;Lcom/vungle/warren/DirectDownloadAdapter;Lcom/vungle/warren/presenter/AdvertisementPresenter$EventListener;)V");
				// This path runs only when GetType() is exactly this type, so the cached
				// constructor of class_ref is the right one.
				SetHandle (
						JNIEnv.StartCreateInstance (class_ref, id_ctor_Landroid_content_Context_Ljava_lang_String_Lcom_vungle_warren_DirectDownloadAdapter_Lcom_vungle_warren_presenter_AdvertisementPresenter_EventListener_, __args),
						JniHandleOwnership.TransferLocalRef);
				// Runs the Java constructor on the object just allocated and bound to this
				// wrapper.
				JNIEnv.FinishCreateInstance (Handle, class_ref, id_ctor_Landroid_content_Context_Ljava_lang_String_Lcom_vungle_warren_DirectDownloadAdapter_Lcom_vungle_warren_presenter_AdvertisementPresenter_EventListener_, __args);
			} finally {
				// Only the placement string's local reference is freed here. The other three
				// arguments are existing Java objects that this constructor did not create.
				JNIEnv.DeleteLocalRef (native_placementID);
			}
		}

		/// <summary>
		/// Cache for the delegate that Java uses to call the C# getter. It stays null until the
		/// runtime asks for it.
		/// </summary>
		static Delegate cb_getWebsiteUrl;
#pragma warning disable 0169
		/// <summary>
		/// Named in the Register attribute on WebsiteUrl. The runtime calls it when it binds native
		/// methods for a subclass that overrides the getter.
		/// </summary>
		static Delegate GetGetWebsiteUrlHandler ()
		{
			if (cb_getWebsiteUrl == null)
				cb_getWebsiteUrl = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetWebsiteUrl);
			// Later calls return the same delegate instance, so the wrapper is built once.
			return cb_getWebsiteUrl;
		}

		/// <summary>
		/// Entry point from Java: it finds the C# peer for the Java object and reads WebsiteUrl,
		/// which may be a subclass override.
		/// </summary>
		static IntPtr n_GetWebsiteUrl (IntPtr jnienv, IntPtr native__this)
		{
			// DoNotTransfer is used because the reference to the Java object belongs to the Java
			// caller and must not be released here.
			global::Com.Vungle.Warren.UI.VungleNativeView __this = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.UI.VungleNativeView> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// The managed string is turned into a new Java string local reference, which Java
			// receives as the return value.
			return JNIEnv.NewString (__this.WebsiteUrl);
		}
#pragma warning restore 0169

		/// <summary>
		/// Cached method ID for getWebsiteUrl, used only on the exact-type path.
		/// </summary>
		static IntPtr id_getWebsiteUrl;
		/// <summary>
		/// Reads the URL from the Java side. When the wrapper is a subclass, it reads this class's
		/// Java implementation rather than any override.
		/// </summary>
		public virtual unsafe string WebsiteUrl {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.ui']/class[@name='VungleNativeView']/method[@name='getWebsiteUrl' and count(parameter)=0]"
			[Register ("getWebsiteUrl", "()Ljava/lang/String;", "GetGetWebsiteUrlHandler")]
			get {
				// The ID is looked up once against class_ref and reused by later reads.
				if (id_getWebsiteUrl == IntPtr.Zero)
					id_getWebsiteUrl = JNIEnv.GetMethodID (class_ref, "getWebsiteUrl", "()Ljava/lang/String;");

				// TransferLocalRef lets GetString convert the returned Java string and then free
				// its local reference. A subclass takes the else branch, which looks up the ID
				// again on each read.
				if (GetType () == ThresholdType)
					return JNIEnv.GetString (JNIEnv.CallObjectMethod  (Handle, id_getWebsiteUrl), JniHandleOwnership.TransferLocalRef);
				else
					return JNIEnv.GetString (JNIEnv.CallNonvirtualObjectMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getWebsiteUrl", "()Ljava/lang/String;")), JniHandleOwnership.TransferLocalRef);
			}
		}

		/// <summary>
		/// Delegate cache for Java-to-C# calls of close().
		/// </summary>
		static Delegate cb_close;
#pragma warning disable 0169
		/// <summary>
		/// Named in Close's Register attribute. The runtime uses it only when a subclass overrides
		/// Close.
		/// </summary>
		static Delegate GetCloseHandler ()
		{
			if (cb_close == null)
				cb_close = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_Close);
			// Built once, then returned again on later calls.
			return cb_close;
		}

		/// <summary>
		/// Maps the Java receiver to its C# peer and calls Close, so an override in a subclass
		/// runs.
		/// </summary>
		static void n_Close (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Vungle.Warren.UI.VungleNativeView __this = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.UI.VungleNativeView> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.Close ();
		}
#pragma warning restore 0169

		/// <summary>
		/// Cached ID of Java close(), filled on the first call.
		/// </summary>
		static IntPtr id_close;
		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.ui']/class[@name='VungleNativeView']/method[@name='close' and count(parameter)=0]"
		[Register ("close", "()V", "GetCloseHandler")]
		public virtual unsafe void Close ()
		{
			// After this check the ID is non-zero for the exact-type branch. The subclass branch
			// does not cache its ID.
			if (id_close == IntPtr.Zero)
				id_close = JNIEnv.GetMethodID (class_ref, "close", "()V");

			// A subclass overriding Close that calls base lands in the else branch. The
			// non-virtual call runs this class's Java close() instead of dispatching back to the
			// override.
			if (GetType () == ThresholdType)
				JNIEnv.CallVoidMethod  (Handle, id_close);
			else
				JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "close", "()V"));
		}

		/// <summary>
		/// Delegate cache for Java calls of finishDisplayingAd() that reach C#.
		/// </summary>
		static Delegate cb_finishDisplayingAd;
#pragma warning disable 0169
		/// <summary>
		/// Handler named in the Register attribute of FinishDisplayingAd, built lazily on first
		/// request.
		/// </summary>
		static Delegate GetFinishDisplayingAdHandler ()
		{
			if (cb_finishDisplayingAd == null)
				cb_finishDisplayingAd = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_FinishDisplayingAd);
			return cb_finishDisplayingAd;
		}

		/// <summary>
		/// Bridges a Java call of finishDisplayingAd() to the C# method of the peer object.
		/// </summary>
		static void n_FinishDisplayingAd (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Vungle.Warren.UI.VungleNativeView __this = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.UI.VungleNativeView> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.FinishDisplayingAd ();
		}
#pragma warning restore 0169

		/// <summary>
		/// Cached ID for finishDisplayingAd, shared by all instances.
		/// </summary>
		static IntPtr id_finishDisplayingAd;
		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.ui']/class[@name='VungleNativeView']/method[@name='finishDisplayingAd' and count(parameter)=0]"
		[Register ("finishDisplayingAd", "()V", "GetFinishDisplayingAdHandler")]
		public virtual unsafe void FinishDisplayingAd ()
		{
			// Lazy lookup against class_ref. The Java method takes no arguments, so no argument
			// array is built.
			if (id_finishDisplayingAd == IntPtr.Zero)
				id_finishDisplayingAd = JNIEnv.GetMethodID (class_ref, "finishDisplayingAd", "()V");

			// Same split as the other members: a virtual call for this exact type, a non-virtual
			// call against ThresholdClass for subclasses.
			if (GetType () == ThresholdType)
				JNIEnv.CallVoidMethod  (Handle, id_finishDisplayingAd);
			else
				JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "finishDisplayingAd", "()V"));
		}

		/// <summary>
		/// Delegate cache for Java calls of open(String).
		/// </summary>
		static Delegate cb_open_Ljava_lang_String_;
#pragma warning disable 0169
		/// <summary>
		/// Returned to the runtime when a subclass overriding Open is registered.
		/// </summary>
		static Delegate GetOpen_Ljava_lang_String_Handler ()
		{
			if (cb_open_Ljava_lang_String_ == null)
				cb_open_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_Open_Ljava_lang_String_);
			return cb_open_Ljava_lang_String_;
		}

		/// <summary>
		/// native_url belongs to the Java caller. It is read as a C# string and then passed to
		/// Open, which may be overridden.
		/// </summary>
		static void n_Open_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_url)
		{
			global::Com.Vungle.Warren.UI.VungleNativeView __this = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.UI.VungleNativeView> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// DoNotTransfer leaves the caller's local reference alone, since Java frees its own
			// arguments.
			string url = JNIEnv.GetString (native_url, JniHandleOwnership.DoNotTransfer);
			__this.Open (url);
		}
#pragma warning restore 0169

		/// <summary>
		/// Cached ID for open(String).
		/// </summary>
		static IntPtr id_open_Ljava_lang_String_;
		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.ui']/class[@name='VungleNativeView']/method[@name='open' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		[Register ("open", "(Ljava/lang/String;)V", "GetOpen_Ljava_lang_String_Handler")]
		public virtual unsafe void Open (string url)
		{
			if (id_open_Ljava_lang_String_ == IntPtr.Zero)
				id_open_Ljava_lang_String_ = JNIEnv.GetMethodID (class_ref, "open", "(Ljava/lang/String;)V");
			// A Java copy of url is made for the call. It is a local reference that must be
			// deleted to keep the local-reference table from filling in long-running code.
			IntPtr native_url = JNIEnv.NewString (url);
			try {
				// One slot holding the Java string, matching the single String parameter.
				JValue* __args = stackalloc JValue [1];
				__args [0] = new JValue (native_url);
				if (GetType () == ThresholdType)
					JNIEnv.CallVoidMethod  (Handle, id_open_Ljava_lang_String_, __args);
				else
					JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "open", "(Ljava/lang/String;)V"), __args);
			} finally {
				// Runs even if the Java call throws, so the string's local reference is always
				// released.
				JNIEnv.DeleteLocalRef (native_url);
			}
		}

		/// <summary>
		/// Delegate cache for Java calls of playVideo(Uri, boolean).
		/// </summary>
		static Delegate cb_playVideo_Landroid_net_Uri_Z;
#pragma warning disable 0169
		static Delegate GetPlayVideo_Landroid_net_Uri_ZHandler ()
		{
			// The delegate type lists the JNI env, the receiver, the Uri reference and the
			// boolean, in that order.
			if (cb_playVideo_Landroid_net_Uri_Z == null)
				cb_playVideo_Landroid_net_Uri_Z = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr, bool>) n_PlayVideo_Landroid_net_Uri_Z);
			return cb_playVideo_Landroid_net_Uri_Z;
		}

		/// <summary>
		/// The Uri reference is turned into its C# wrapper before calling PlayVideo. The boolean
		/// arrives already converted.
		/// </summary>
		static void n_PlayVideo_Landroid_net_Uri_Z (IntPtr jnienv, IntPtr native__this, IntPtr native_uri, bool startMuted)
		{
			global::Com.Vungle.Warren.UI.VungleNativeView __this = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.UI.VungleNativeView> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// DoNotTransfer keeps the Java caller as owner of the Uri reference.
			global::Android.Net.Uri uri = global::Java.Lang.Object.GetObject<global::Android.Net.Uri> (native_uri, JniHandleOwnership.DoNotTransfer);
			__this.PlayVideo (uri, startMuted);
		}
#pragma warning restore 0169

		/// <summary>
		/// Cached ID for playVideo with signature (Landroid/net/Uri;Z)V.
		/// </summary>
		static IntPtr id_playVideo_Landroid_net_Uri_Z;
		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.ui']/class[@name='VungleNativeView']/method[@name='playVideo' and count(parameter)=2 and parameter[1][@type='android.net.Uri'] and parameter[2][@type='boolean']]"
		[Register ("playVideo", "(Landroid/net/Uri;Z)V", "GetPlayVideo_Landroid_net_Uri_ZHandler")]
		public virtual unsafe void PlayVideo (global::Android.Net.Uri uri, bool startMuted)
		{
			// The lookup uses the exact signature, so only the Uri-plus-boolean overload is bound.
			if (id_playVideo_Landroid_net_Uri_Z == IntPtr.Zero)
				id_playVideo_Landroid_net_Uri_Z = JNIEnv.GetMethodID (class_ref, "playVideo", "(Landroid/net/Uri;Z)V");
			// The Uri is an existing Java object passed by its handle, so nothing is created here
			// and no finally block is needed.
			JValue* __args = stackalloc JValue [2];
			__args [0] = new JValue (uri);
			// The boolean is packed into the second slot, matching the Z in the signature.
			__args [1] = new JValue (startMuted);
			// Virtual call for this exact type, non-virtual call through ThresholdClass for a
			// subclass.
			if (GetType () == ThresholdType)
				JNIEnv.CallVoidMethod  (Handle, id_playVideo_Landroid_net_Uri_Z, __args);
			else
				JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "playVideo", "(Landroid/net/Uri;Z)V"), __args);
		}

		/// <summary>
		/// Delegate cache for Java calls of renderNativeView().
		/// </summary>
		static Delegate cb_renderNativeView;
#pragma warning disable 0169
		/// <summary>
		/// Handler for subclasses that override RenderNativeView, created on first request.
		/// </summary>
		static Delegate GetRenderNativeViewHandler ()
		{
			if (cb_renderNativeView == null)
				cb_renderNativeView = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_RenderNativeView);
			return cb_renderNativeView;
		}

		/// <summary>
		/// Calls the C# RenderNativeView and hands the resulting View back to Java.
		/// </summary>
		static IntPtr n_RenderNativeView (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Vungle.Warren.UI.VungleNativeView __this = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.UI.VungleNativeView> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// ToLocalJniHandle gives Java a new local reference to the View's Java object as the
			// return value.
			return JNIEnv.ToLocalJniHandle (__this.RenderNativeView ());
		}
#pragma warning restore 0169

		/// <summary>
		/// Cached ID for renderNativeView, which returns an android.view.View.
		/// </summary>
		static IntPtr id_renderNativeView;
		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.ui']/class[@name='VungleNativeView']/method[@name='renderNativeView' and count(parameter)=0]"
		[Register ("renderNativeView", "()Landroid/view/View;", "GetRenderNativeViewHandler")]
		public virtual unsafe global::Android.Views.View RenderNativeView ()
		{
			// Looked up on first call and reused afterwards.
			if (id_renderNativeView == IntPtr.Zero)
				id_renderNativeView = JNIEnv.GetMethodID (class_ref, "renderNativeView", "()Landroid/view/View;");

			// TransferLocalRef lets GetObject take over the returned local reference while it
			// returns the C# wrapper for the Java View.
			if (GetType () == ThresholdType)
				return global::Java.Lang.Object.GetObject<global::Android.Views.View> (JNIEnv.CallObjectMethod  (Handle, id_renderNativeView), JniHandleOwnership.TransferLocalRef);
			else
				return global::Java.Lang.Object.GetObject<global::Android.Views.View> (JNIEnv.CallNonvirtualObjectMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "renderNativeView", "()Landroid/view/View;")), JniHandleOwnership.TransferLocalRef);
		}

		/// <summary>
		/// Delegate cache for Java calls of setAdVisibility(boolean).
		/// </summary>
		static Delegate cb_setAdVisibility_Z;
#pragma warning disable 0169
		/// <summary>
		/// Handler named in SetAdVisibility's Register attribute.
		/// </summary>
		static Delegate GetSetAdVisibility_ZHandler ()
		{
			if (cb_setAdVisibility_Z == null)
				cb_setAdVisibility_Z = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, bool>) n_SetAdVisibility_Z);
			return cb_setAdVisibility_Z;
		}

		/// <summary>
		/// Passes the boolean from Java to the C# SetAdVisibility of the peer.
		/// </summary>
		static void n_SetAdVisibility_Z (IntPtr jnienv, IntPtr native__this, bool isVisible)
		{
			global::Com.Vungle.Warren.UI.VungleNativeView __this = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.UI.VungleNativeView> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.SetAdVisibility (isVisible);
		}
#pragma warning restore 0169

		/// <summary>
		/// Cached ID for setAdVisibility with signature (Z)V.
		/// </summary>
		static IntPtr id_setAdVisibility_Z;
		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.ui']/class[@name='VungleNativeView']/method[@name='setAdVisibility' and count(parameter)=1 and parameter[1][@type='boolean']]"
		[Register ("setAdVisibility", "(Z)V", "GetSetAdVisibility_ZHandler")]
		public virtual unsafe void SetAdVisibility (bool isVisible)
		{
			// Lazy lookup of the ID. The lookup is by name and signature, so a change to the Java
			// parameter type would make it fail.
			if (id_setAdVisibility_Z == IntPtr.Zero)
				id_setAdVisibility_Z = JNIEnv.GetMethodID (class_ref, "setAdVisibility", "(Z)V");
			// A single JValue carries the boolean. No local references are created, so there is no
			// cleanup.
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (isVisible);
			// The subclass branch looks up the method ID on ThresholdClass on every call.
			if (GetType () == ThresholdType)
				JNIEnv.CallVoidMethod  (Handle, id_setAdVisibility_Z, __args);
			else
				JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "setAdVisibility", "(Z)V"), __args);
		}

		/// <summary>
		/// Delegate cache for Java calls of setOrientation(int).
		/// </summary>
		static Delegate cb_setOrientation_I;
#pragma warning disable 0169
		/// <summary>
		/// Built when the runtime registers a subclass that overrides SetOrientation.
		/// </summary>
		static Delegate GetSetOrientation_IHandler ()
		{
			if (cb_setOrientation_I == null)
				cb_setOrientation_I = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, int>) n_SetOrientation_I);
			return cb_setOrientation_I;
		}

		/// <summary>
		/// Forwards the int from Java unchanged to the C# SetOrientation.
		/// </summary>
		static void n_SetOrientation_I (IntPtr jnienv, IntPtr native__this, int orientation)
		{
			global::Com.Vungle.Warren.UI.VungleNativeView __this = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.UI.VungleNativeView> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.SetOrientation (orientation);
		}
#pragma warning restore 0169

		/// <summary>
		/// Cached ID for setOrientation with signature (I)V.
		/// </summary>
		static IntPtr id_setOrientation_I;
		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.ui']/class[@name='VungleNativeView']/method[@name='setOrientation' and count(parameter)=1 and parameter[1][@type='int']]"
		[Register ("setOrientation", "(I)V", "GetSetOrientation_IHandler")]
		public virtual unsafe void SetOrientation (int orientation)
		{
			// Looked up once against class_ref.
			if (id_setOrientation_I == IntPtr.Zero)
				id_setOrientation_I = JNIEnv.GetMethodID (class_ref, "setOrientation", "(I)V");
			// The int goes through without a range check. Any meaning of the value is left to the
			// Java method.
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (orientation);
			// Same exact-type test as the other members decides between virtual and non-virtual
			// dispatch.
			if (GetType () == ThresholdType)
				JNIEnv.CallVoidMethod  (Handle, id_setOrientation_I, __args);
			else
				JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "setOrientation", "(I)V"), __args);
		}

		/// <summary>
		/// Delegate cache for Java calls of setVisibility(boolean).
		/// </summary>
		static Delegate cb_setVisibility_Z;
#pragma warning disable 0169
		/// <summary>
		/// Handler named in SetVisibility's Register attribute, built on first use.
		/// </summary>
		static Delegate GetSetVisibility_ZHandler ()
		{
			if (cb_setVisibility_Z == null)
				cb_setVisibility_Z = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, bool>) n_SetVisibility_Z);
			return cb_setVisibility_Z;
		}

		/// <summary>
		/// Passes Java's boolean to the C# SetVisibility(bool) of the peer.
		/// </summary>
		static void n_SetVisibility_Z (IntPtr jnienv, IntPtr native__this, bool isVisible)
		{
			global::Com.Vungle.Warren.UI.VungleNativeView __this = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.UI.VungleNativeView> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.SetVisibility (isVisible);
		}
#pragma warning restore 0169

		/// <summary>
		/// Cached ID for setVisibility(boolean). The separate signature keeps it apart from the
		/// inherited int-based setVisibility of View.
		/// </summary>
		static IntPtr id_setVisibility_Z;
		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.ui']/class[@name='VungleNativeView']/method[@name='setVisibility' and count(parameter)=1 and parameter[1][@type='boolean']]"
		[Register ("setVisibility", "(Z)V", "GetSetVisibility_ZHandler")]
		public virtual unsafe void SetVisibility (bool isVisible)
		{
			// The lookup uses "(Z)V", so it resolves the boolean overload and not the View method
			// that takes an int.
			if (id_setVisibility_Z == IntPtr.Zero)
				id_setVisibility_Z = JNIEnv.GetMethodID (class_ref, "setVisibility", "(Z)V");
			// The boolean is packed into one argument slot.
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (isVisible);
			// For a subclass, the non-virtual call runs this class's Java setVisibility(boolean)
			// directly.
			if (GetType () == ThresholdType)
				JNIEnv.CallVoidMethod  (Handle, id_setVisibility_Z, __args);
			else
				JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "setVisibility", "(Z)V"), __args);
		}

		/// <summary>
		/// Delegate cache for Java calls of showCTAOverlay(boolean, boolean, int).
		/// </summary>
		static Delegate cb_showCTAOverlay_ZZI;
#pragma warning disable 0169
		/// <summary>
		/// The delegate type carries two booleans and an int after the env and receiver.
		/// </summary>
		static Delegate GetShowCTAOverlay_ZZIHandler ()
		{
			if (cb_showCTAOverlay_ZZI == null)
				cb_showCTAOverlay_ZZI = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, bool, bool, int>) n_ShowCTAOverlay_ZZI);
			return cb_showCTAOverlay_ZZI;
		}

		/// <summary>
		/// Forwards all three arguments in the same order to the C# ShowCTAOverlay.
		/// </summary>
		static void n_ShowCTAOverlay_ZZI (IntPtr jnienv, IntPtr native__this, bool clickEnabled, bool enabled, int size)
		{
			global::Com.Vungle.Warren.UI.VungleNativeView __this = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.UI.VungleNativeView> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.ShowCTAOverlay (clickEnabled, enabled, size);
		}
#pragma warning restore 0169

		/// <summary>
		/// Cached ID for showCTAOverlay with signature (ZZI)V.
		/// </summary>
		static IntPtr id_showCTAOverlay_ZZI;
		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.ui']/class[@name='VungleNativeView']/method[@name='showCTAOverlay' and count(parameter)=3 and parameter[1][@type='boolean'] and parameter[2][@type='boolean'] and parameter[3][@type='int']]"
		[Register ("showCTAOverlay", "(ZZI)V", "GetShowCTAOverlay_ZZIHandler")]
		public virtual unsafe void ShowCTAOverlay (bool clickEnabled, bool enabled, int size)
		{
			// Looked up on first call and shared afterwards.
			if (id_showCTAOverlay_ZZI == IntPtr.Zero)
				id_showCTAOverlay_ZZI = JNIEnv.GetMethodID (class_ref, "showCTAOverlay", "(ZZI)V");
			// Three slots that follow the (ZZI) order: clickEnabled, enabled, size. Swapping the
			// two booleans would compile but pass them to the wrong Java parameters.
			JValue* __args = stackalloc JValue [3];
			__args [0] = new JValue (clickEnabled);
			__args [1] = new JValue (enabled);
			__args [2] = new JValue (size);
			// Same dispatch split as elsewhere, with the three-slot argument array.
			if (GetType () == ThresholdType)
				JNIEnv.CallVoidMethod  (Handle, id_showCTAOverlay_ZZI, __args);
			else
				JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "showCTAOverlay", "(ZZI)V"), __args);
		}

		/// <summary>
		/// Delegate cache for Java calls of showCloseButton().
		/// </summary>
		static Delegate cb_showCloseButton;
#pragma warning disable 0169
		/// <summary>
		/// Handler for subclasses that override ShowCloseButton.
		/// </summary>
		static Delegate GetShowCloseButtonHandler ()
		{
			if (cb_showCloseButton == null)
				cb_showCloseButton = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_ShowCloseButton);
			return cb_showCloseButton;
		}

		/// <summary>
		/// Maps the Java receiver to its C# peer and calls ShowCloseButton.
		/// </summary>
		static void n_ShowCloseButton (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Vungle.Warren.UI.VungleNativeView __this = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.UI.VungleNativeView> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.ShowCloseButton ();
		}
#pragma warning restore 0169

		/// <summary>
		/// Cached ID for showCloseButton.
		/// </summary>
		static IntPtr id_showCloseButton;
		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.ui']/class[@name='VungleNativeView']/method[@name='showCloseButton' and count(parameter)=0]"
		[Register ("showCloseButton", "()V", "GetShowCloseButtonHandler")]
		public virtual unsafe void ShowCloseButton ()
		{
			// Lazy lookup. No arguments are packed because the signature is ()V.
			if (id_showCloseButton == IntPtr.Zero)
				id_showCloseButton = JNIEnv.GetMethodID (class_ref, "showCloseButton", "()V");

			// A virtual call for this exact type; a subclass goes through ThresholdClass.
			if (GetType () == ThresholdType)
				JNIEnv.CallVoidMethod  (Handle, id_showCloseButton);
			else
				JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "showCloseButton", "()V"));
		}

		/// <summary>
		/// Delegate cache for Java calls of showDialog with four strings and a click listener.
		/// </summary>
		static Delegate cb_showDialog_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Landroid_content_DialogInterface_OnClickListener_;
#pragma warning disable 0169
		/// <summary>
		/// Returned to the runtime when a subclass overrides ShowDialog.
		/// </summary>
		static Delegate GetShowDialog_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Landroid_content_DialogInterface_OnClickListener_Handler ()
		{
			// The delegate takes seven IntPtrs: env, receiver, four strings and the listener.
			if (cb_showDialog_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Landroid_content_DialogInterface_OnClickListener_ == null)
				cb_showDialog_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Landroid_content_DialogInterface_OnClickListener_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr, IntPtr, IntPtr, IntPtr, IntPtr>) n_ShowDialog_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Landroid_content_DialogInterface_OnClickListener_);
			return cb_showDialog_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Landroid_content_DialogInterface_OnClickListener_;
		}

		/// <summary>
		/// Converts each Java argument to its C# form before calling ShowDialog on the peer.
		/// </summary>
		static void n_ShowDialog_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Landroid_content_DialogInterface_OnClickListener_ (IntPtr jnienv, IntPtr native__this, IntPtr native_title, IntPtr native_body, IntPtr native_resume, IntPtr native_close, IntPtr native_responseListener)
		{
			global::Com.Vungle.Warren.UI.VungleNativeView __this = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.UI.VungleNativeView> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// Each string is read with DoNotTransfer, since the Java caller still owns the
			// reference.
			string title = JNIEnv.GetString (native_title, JniHandleOwnership.DoNotTransfer);
			string body = JNIEnv.GetString (native_body, JniHandleOwnership.DoNotTransfer);
			string resume = JNIEnv.GetString (native_resume, JniHandleOwnership.DoNotTransfer);
			string close = JNIEnv.GetString (native_close, JniHandleOwnership.DoNotTransfer);
			// The listener reference is wrapped as the C# interface, so ShowDialog can call it or
			// pass it back to Java.
			global::Android.Content.IDialogInterfaceOnClickListener responseListener = global::Java.Lang.Object.GetObject<global::Android.Content.IDialogInterfaceOnClickListener> (native_responseListener, JniHandleOwnership.DoNotTransfer);
			// The four strings keep their order: title, body, resume, close.
			__this.ShowDialog (title, body, resume, close, responseListener);
		}
#pragma warning restore 0169

		/// <summary>
		/// Cached ID for showDialog with its five-parameter signature.
		/// </summary>
		static IntPtr id_showDialog_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Landroid_content_DialogInterface_OnClickListener_;
		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.ui']/class[@name='VungleNativeView']/method[@name='showDialog' and count(parameter)=5 and parameter[1][@type='java.lang.String'] and parameter[2][@type='java.lang.String'] and parameter[3][@type='java.lang.String'] and parameter[4][@type='java.lang.String'] and parameter[5][@type='android.content.DialogInterface.OnClickListener']]"
		[Register ("showDialog", "(Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;Landroid/content/DialogInterface$OnClickListener;)V", "GetShowDialog_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Landroid_content_DialogInterface_OnClickListener_Handler")]
		public virtual unsafe void ShowDialog (string title, string body, string resume, string close, global::Android.Content.IDialogInterfaceOnClickListener responseListener)
		{
			// The ID is looked up once against class_ref.
			if (id_showDialog_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Landroid_content_DialogInterface_OnClickListener_ == IntPtr.Zero)
				id_showDialog_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Landroid_content_DialogInterface_OnClickListener_ = JNIEnv.GetMethodID (class_ref, "showDialog", "(Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;Landroid/content/DialogInterface$OnClickListener;)V");
			// Four Java string local references are created, one per text argument, all deleted in
			// the finally block below.
			IntPtr native_title = JNIEnv.NewString (title);
			IntPtr native_body = JNIEnv.NewString (body);
			IntPtr native_resume = JNIEnv.NewString (resume);
			IntPtr native_close = JNIEnv.NewString (close);
			try {
				// Five slots matching the signature order. The listener in the last slot is passed
				// as the existing Java object.
				JValue* __args = stackalloc JValue [5];
				__args [0] = new JValue (native_title);
				__args [1] = new JValue (native_body);
				__args [2] = new JValue (native_resume);
				__args [3] = new JValue (native_close);
				// The listener is not a new local reference, so the finally block leaves it alone.
				__args [4] = new JValue (responseListener);
				// Virtual call for this exact type, non-virtual for a subclass.
				if (GetType () == ThresholdType)
					JNIEnv.CallVoidMethod  (Handle, id_showDialog_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Landroid_content_DialogInterface_OnClickListener_, __args);
				else
					JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "showDialog", "(Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;Landroid/content/DialogInterface$OnClickListener;)V"), __args);
			} finally {
				// Deleted in the finally block, so the four strings do not outlive the call even
				// if Java throws.
				JNIEnv.DeleteLocalRef (native_title);
				JNIEnv.DeleteLocalRef (native_body);
				JNIEnv.DeleteLocalRef (native_resume);
				JNIEnv.DeleteLocalRef (native_close);
			}
		}

		/// <summary>
		/// Delegate cache for Java calls of showWebsite(String).
		/// </summary>
		static Delegate cb_showWebsite_Ljava_lang_String_;
#pragma warning disable 0169
		/// <summary>
		/// Handler named in ShowWebsite's Register attribute, created lazily.
		/// </summary>
		static Delegate GetShowWebsite_Ljava_lang_String_Handler ()
		{
			if (cb_showWebsite_Ljava_lang_String_ == null)
				cb_showWebsite_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_ShowWebsite_Ljava_lang_String_);
			return cb_showWebsite_Ljava_lang_String_;
		}

		/// <summary>
		/// Reads the Java url argument as a C# string and calls ShowWebsite on the peer.
		/// </summary>
		static void n_ShowWebsite_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_url)
		{
			global::Com.Vungle.Warren.UI.VungleNativeView __this = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.UI.VungleNativeView> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			string url = JNIEnv.GetString (native_url, JniHandleOwnership.DoNotTransfer);
			__this.ShowWebsite (url);
		}
#pragma warning restore 0169

		/// <summary>
		/// Cached ID for showWebsite(String).
		/// </summary>
		static IntPtr id_showWebsite_Ljava_lang_String_;
		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.ui']/class[@name='VungleNativeView']/method[@name='showWebsite' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		[Register ("showWebsite", "(Ljava/lang/String;)V", "GetShowWebsite_Ljava_lang_String_Handler")]
		public virtual unsafe void ShowWebsite (string url)
		{
			// Looked up against class_ref on the first call only.
			if (id_showWebsite_Ljava_lang_String_ == IntPtr.Zero)
				id_showWebsite_Ljava_lang_String_ = JNIEnv.GetMethodID (class_ref, "showWebsite", "(Ljava/lang/String;)V");
			// Creates a Java copy of url for the call. The finally block deletes it.
			IntPtr native_url = JNIEnv.NewString (url);
			try {
				// A single slot holding the string reference.
				JValue* __args = stackalloc JValue [1];
				__args [0] = new JValue (native_url);
				// The same exact-type test chooses between CallVoidMethod and
				// CallNonvirtualVoidMethod.
				if (GetType () == ThresholdType)
					JNIEnv.CallVoidMethod  (Handle, id_showWebsite_Ljava_lang_String_, __args);
				else
					JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "showWebsite", "(Ljava/lang/String;)V"), __args);
			} finally {
				// Releases the string's local reference on both success and exception.
				JNIEnv.DeleteLocalRef (native_url);
			}
		}

		/// <summary>
		/// Delegate cache for Java calls of updateWindow(boolean).
		/// </summary>
		static Delegate cb_updateWindow_Z;
#pragma warning disable 0169
		/// <summary>
		/// Handler for subclasses that override UpdateWindow, built on first request.
		/// </summary>
		static Delegate GetUpdateWindow_ZHandler ()
		{
			if (cb_updateWindow_Z == null)
				cb_updateWindow_Z = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, bool>) n_UpdateWindow_Z);
			return cb_updateWindow_Z;
		}

		/// <summary>
		/// Forwards the boolean from Java to the C# UpdateWindow of the peer.
		/// </summary>
		static void n_UpdateWindow_Z (IntPtr jnienv, IntPtr native__this, bool isFlexView)
		{
			global::Com.Vungle.Warren.UI.VungleNativeView __this = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.UI.VungleNativeView> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.UpdateWindow (isFlexView);
		}
#pragma warning restore 0169

		/// <summary>
		/// Cached ID for updateWindow with signature (Z)V.
		/// </summary>
		static IntPtr id_updateWindow_Z;
		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.ui']/class[@name='VungleNativeView']/method[@name='updateWindow' and count(parameter)=1 and parameter[1][@type='boolean']]"
		[Register ("updateWindow", "(Z)V", "GetUpdateWindow_ZHandler")]
		public virtual unsafe void UpdateWindow (bool isFlexView)
		{
			// Looked up once and shared by all instances.
			if (id_updateWindow_Z == IntPtr.Zero)
				id_updateWindow_Z = JNIEnv.GetMethodID (class_ref, "updateWindow", "(Z)V");
			// One JValue carries isFlexView. Nothing needs freeing afterwards.
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (isFlexView);
			// For a subclass, the non-virtual path looks up updateWindow on ThresholdClass each
			// time.
			if (GetType () == ThresholdType)
				JNIEnv.CallVoidMethod  (Handle, id_updateWindow_Z, __args);
			else
				JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "updateWindow", "(Z)V"), __args);
		}
	}
}
#pragma warning restore 1591
