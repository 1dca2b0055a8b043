/*
 * Exposes a Java presenter object to managed code through JNI and lets the Java side call back
 * into managed overrides of its methods. Each wrapped Java method gets four pieces: a cached
 * callback delegate, a static n_ method that turns raw JNI handles into managed objects and calls
 * the public member, a cached method ID, and the public virtual member. That member packs its
 * arguments into JValue slots and makes a virtual or a nonvirtual JNI call, depending on whether
 * the instance is a managed subclass. The Error and Next events share one listener implementor
 * that is installed through SetEventListener and removed again once it has no handlers left.
 */
using Android.OS;
using Android.Runtime;
using Android.Webkit;
using Android.Widget;
using Com.Vungle.Warren.UI;
using System;

namespace Com.Vungle.Warren.Presenter
{
	/// <java-name>
	/// com/vungle/warren/presenter/WebAdPresenter
	/// </java-name>
	[global::Android.Runtime.Register ("com/vungle/warren/presenter/WebAdPresenter", DoNotGenerateAcw=true)]
	public class WebAdPresenter : global::Java.Lang.Object, global::Com.Vungle.Warren.UI.JavascriptBridge.IActionHandler, global::Com.Vungle.Warren.UI.VungleWebClient.IMRAIDDelegate, global::Com.Vungle.Warren.Presenter.IAdvertisementPresenter {
		
		// Metadata.xml XPath field reference: path="/api/package[@name='com.vungle.warren.presenter']/class[@name='WebAdPresenter']/field[@name='NINE_BY_SIXTEEN_ASPECT_RATIO']"
		[Register ("NINE_BY_SIXTEEN_ASPECT_RATIO")]
		protected const double NineBySixteenAspectRatio = 0.5625;

		/// <summary>
		/// Holds the JNI class reference once FindClass has filled it in, and stays zero until the
		/// first lookup. The new modifier hides the base field of the same name, so this class
		/// caches its own handle and not the base type's.
		/// </summary>
		internal static new IntPtr java_class_handle;
		/// <summary>
		/// Passes the field by ref, so FindClass does the lookup only while the field is zero and
		/// stores the result for later calls. Every method ID lookup in this class goes through
		/// this class reference.
		/// </summary>
		internal static IntPtr class_ref {
			get {
				return JNIEnv.FindClass ("com/vungle/warren/presenter/WebAdPresenter", ref java_class_handle);
			}
		}

		/// <summary>
		/// The Java class that the nonvirtual calls below target, so that a managed subclass still
		/// reaches this class's Java method bodies.
		/// </summary>
		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		/// <summary>
		/// Each method compares GetType() with this type. If they are equal, the instance is
		/// exactly this wrapper, and a normal virtual JNI call lets Java dispatch as usual. For a
		/// managed subclass, a virtual call would be routed back to the managed override, and it
		/// would recurse when that override calls base, so the nonvirtual path is taken.
		/// </summary>
		protected override global::System.Type ThresholdType {
			get { return typeof (WebAdPresenter); }
		}

		/// <summary>
		/// Wraps a Java object that already exists and does not create a new one. The transfer
		/// value says whether the wrapper takes over the given reference, so pass TransferLocalRef
		/// only for a local reference the caller will not delete itself.
		/// </summary>
		protected WebAdPresenter (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		/// <summary>
		/// Cached callback for getWebViewClient. It is null until the runtime first asks for it,
		/// and the same delegate is reused after that.
		/// </summary>
		static Delegate cb_getWebViewClient;
		#pragma warning disable 0169
		/// <summary>
		/// Named as the third argument of the getter's Register attribute, so the runtime calls it
		/// when it binds a managed subclass's override to the Java method. It creates the delegate
		/// on the first call only. The Func shape (environment handle, object handle, returned
		/// handle) must match the JNI signature of the method.
		/// </summary>
		static Delegate GetGetWebViewClientHandler ()
		{
			if (cb_getWebViewClient == null)
				cb_getWebViewClient = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetWebViewClient);
			return cb_getWebViewClient;
		}

		/// <summary>
		/// Entry point for Java when a managed subclass overrides the getter. The incoming object
		/// handle is borrowed from the JNI call, so it is wrapped with DoNotTransfer. The managed
		/// result is converted to a fresh local reference that Java receives as the return value.
		/// </summary>
		static IntPtr n_GetWebViewClient (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Vungle.Warren.Presenter.WebAdPresenter __this = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Presenter.WebAdPresenter> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.ToLocalJniHandle (__this.WebViewClient);
		}
#pragma warning restore 0169

		/// <summary>
		/// Method ID for getWebViewClient, zero until the getter first runs.
		/// </summary>
		static IntPtr id_getWebViewClient;
		public virtual global::Android.Webkit.WebViewClient WebViewClient {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.presenter']/class[@name='WebAdPresenter']/method[@name='getWebViewClient' and count(parameter)=0]"
			[Register ("getWebViewClient", "()Landroid/webkit/WebViewClient;", "GetGetWebViewClientHandler")]
			get {
				// IntPtr.Zero means the ID has not been looked up yet, so the lookup happens once
				// and later reads reuse the cached ID.
				if (id_getWebViewClient == IntPtr.Zero)
					id_getWebViewClient = JNIEnv.GetMethodID (class_ref, "getWebViewClient", "()Landroid/webkit/WebViewClient;");

				// TransferLocalRef hands the local reference returned by the call to the new
				// wrapper, which is why no DeleteLocalRef appears here. The nonvirtual branch
				// looks up the method ID on ThresholdClass on every call and does not use the
				// cached field.
				if (GetType () == ThresholdType)
					return global::Java.Lang.Object.GetObject<global::Android.Webkit.WebViewClient> (JNIEnv.CallObjectMethod (Handle, id_getWebViewClient), JniHandleOwnership.TransferLocalRef);
				else
					return global::Java.Lang.Object.GetObject<global::Android.Webkit.WebViewClient> (JNIEnv.CallNonvirtualObjectMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getWebViewClient", "()Landroid/webkit/WebViewClient;")), JniHandleOwnership.TransferLocalRef);
			}
		}

		/// <summary>
		/// Cached callback delegate for attach, created on first request.
		/// </summary>
		static Delegate cb_attach_Lcom_vungle_warren_ui_AdView_;
		#pragma warning disable 0169
		/// <summary>
		/// Builds a delegate with three handles in and no result, matching the void attach
		/// signature, and caches it for reuse.
		/// </summary>
		static Delegate GetAttach_Lcom_vungle_warren_ui_AdView_Handler ()
		{
			if (cb_attach_Lcom_vungle_warren_ui_AdView_ == null)
				cb_attach_Lcom_vungle_warren_ui_AdView_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_Attach_Lcom_vungle_warren_ui_AdView_);
			return cb_attach_Lcom_vungle_warren_ui_AdView_;
		}

		/// <summary>
		/// Java calls this when a managed override of Attach exists. Both handles are borrowed for
		/// the duration of the call, so neither wrapper takes ownership.
		/// </summary>
		static void n_Attach_Lcom_vungle_warren_ui_AdView_ (IntPtr jnienv, IntPtr native__this, IntPtr native_adView)
		{
			global::Com.Vungle.Warren.Presenter.WebAdPresenter __this = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Presenter.WebAdPresenter> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// The argument is resolved as the IAdView interface and not as a concrete class, so
			// any Java object implementing that interface can be passed in.
			global::Com.Vungle.Warren.UI.IAdView adView = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.UI.IAdView> (native_adView, JniHandleOwnership.DoNotTransfer);
			// Calls through the virtual member so that a managed subclass's override of Attach is
			// the code that runs.
			__this.Attach (adView);
		}
#pragma warning restore 0169

		/// <summary>
		/// Method ID for attach, looked up on first use.
		/// </summary>
		static IntPtr id_attach_Lcom_vungle_warren_ui_AdView_;
		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.presenter']/class[@name='WebAdPresenter']/method[@name='attach' and count(parameter)=1 and parameter[1][@type='com.vungle.warren.ui.AdView']]"
		[Register ("attach", "(Lcom/vungle/warren/ui/AdView;)V", "GetAttach_Lcom_vungle_warren_ui_AdView_Handler")]
		public virtual unsafe void Attach (global::Com.Vungle.Warren.UI.IAdView adView)
		{
			// Lazy lookup keyed on the zero sentinel; class_ref must resolve first, because
			// GetMethodID needs the class reference.
			if (id_attach_Lcom_vungle_warren_ui_AdView_ == IntPtr.Zero)
				id_attach_Lcom_vungle_warren_ui_AdView_ = JNIEnv.GetMethodID (class_ref, "attach", "(Lcom/vungle/warren/ui/AdView;)V");
			// One stack slot for the single parameter. The slot count and order must match the JNI
			// signature or the Java method reads garbage.
			JValue* __args = stackalloc JValue [1];
			// Stores the adView's existing handle. No new reference is created here, so nothing
			// needs deleting afterwards.
			__args [0] = new JValue (adView);
			// Virtual call for an exact WebAdPresenter and nonvirtual call for managed subclasses,
			// as described on ThresholdType.
			if (GetType () == ThresholdType)
				JNIEnv.CallVoidMethod  (Handle, id_attach_Lcom_vungle_warren_ui_AdView_, __args);
			else
				JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "attach", "(Lcom/vungle/warren/ui/AdView;)V"), __args);
		}

		/// <summary>
		/// Cached callback delegate for generateSaveState.
		/// </summary>
		static Delegate cb_generateSaveState_Landroid_os_Bundle_;
		#pragma warning disable 0169
		/// <summary>
		/// Creates the delegate once; its shape (three handles, no result) matches the
		/// Bundle-taking void method.
		/// </summary>
		static Delegate GetGenerateSaveState_Landroid_os_Bundle_Handler ()
		{
			if (cb_generateSaveState_Landroid_os_Bundle_ == null)
				cb_generateSaveState_Landroid_os_Bundle_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_GenerateSaveState_Landroid_os_Bundle_);
			return cb_generateSaveState_Landroid_os_Bundle_;
		}

		/// <summary>
		/// Bridges Java's generateSaveState call to the managed member, wrapping the borrowed
		/// Bundle handle without taking ownership.
		/// </summary>
		static void n_GenerateSaveState_Landroid_os_Bundle_ (IntPtr jnienv, IntPtr native__this, IntPtr native_savedState)
		{
			global::Com.Vungle.Warren.Presenter.WebAdPresenter __this = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Presenter.WebAdPresenter> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Android.OS.Bundle savedState = global::Java.Lang.Object.GetObject<global::Android.OS.Bundle> (native_savedState, JniHandleOwnership.DoNotTransfer);
			// Nothing is returned, so any effect is visible only through the Bundle object the
			// caller passed.
			__this.GenerateSaveState (savedState);
		}
#pragma warning restore 0169

		/// <summary>
		/// Method ID for generateSaveState, zero until first use.
		/// </summary>
		static IntPtr id_generateSaveState_Landroid_os_Bundle_;
		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.presenter']/class[@name='WebAdPresenter']/method[@name='generateSaveState' and count(parameter)=1 and parameter[1][@type='android.os.Bundle']]"
		[Register ("generateSaveState", "(Landroid/os/Bundle;)V", "GetGenerateSaveState_Landroid_os_Bundle_Handler")]
		public virtual unsafe void GenerateSaveState (global::Android.OS.Bundle savedState)
		{
			// One-time lookup of the method ID against the cached class reference.
			if (id_generateSaveState_Landroid_os_Bundle_ == IntPtr.Zero)
				id_generateSaveState_Landroid_os_Bundle_ = JNIEnv.GetMethodID (class_ref, "generateSaveState", "(Landroid/os/Bundle;)V");
			// Single slot holding the Bundle's handle.
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (savedState);
			// Chooses virtual or nonvirtual dispatch by comparing the runtime type with
			// ThresholdType.
			if (GetType () == ThresholdType)
				JNIEnv.CallVoidMethod  (Handle, id_generateSaveState_Landroid_os_Bundle_, __args);
			else
				JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "generateSaveState", "(Landroid/os/Bundle;)V"), __args);
		}

		/// <summary>
		/// Cached callback delegate for handleAction.
		/// </summary>
		static Delegate cb_handleAction_Ljava_lang_String_;
		#pragma warning disable 0169
		/// <summary>
		/// Creates the delegate once; the string arrives as a raw handle and is converted in
		/// n_HandleAction_Ljava_lang_String_.
		/// </summary>
		static Delegate GetHandleAction_Ljava_lang_String_Handler ()
		{
			if (cb_handleAction_Ljava_lang_String_ == null)
				cb_handleAction_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_HandleAction_Ljava_lang_String_);
			return cb_handleAction_Ljava_lang_String_;
		}

		/// <summary>
		/// Java calls this for a managed override of HandleAction.
		/// </summary>
		static void n_HandleAction_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_action)
		{
			global::Com.Vungle.Warren.Presenter.WebAdPresenter __this = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Presenter.WebAdPresenter> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// Copies the Java string into a managed string. DoNotTransfer leaves the caller's
			// reference alone, because Java still owns it.
			string action = JNIEnv.GetString (native_action, JniHandleOwnership.DoNotTransfer);
			// The managed string is passed on; the Java reference stays valid only for this call.
			__this.HandleAction (action);
		}
#pragma warning restore 0169

		/// <summary>
		/// Method ID for handleAction.
		/// </summary>
		static IntPtr id_handleAction_Ljava_lang_String_;
		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.presenter']/class[@name='WebAdPresenter']/method[@name='handleAction' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		[Register ("handleAction", "(Ljava/lang/String;)V", "GetHandleAction_Ljava_lang_String_Handler")]
		public virtual unsafe void HandleAction (string action)
		{
			// Resolved once and then reused from the static field.
			if (id_handleAction_Ljava_lang_String_ == IntPtr.Zero)
				id_handleAction_Ljava_lang_String_ = JNIEnv.GetMethodID (class_ref, "handleAction", "(Ljava/lang/String;)V");
			// Creates a new Java local reference for the string, which this method owns and has to
			// release.
			IntPtr native_action = JNIEnv.NewString (action);
			// The try block ensures the local reference is deleted even if the Java method throws,
			// since local references pile up until the thread returns to Java.
			try {
				JValue* __args = stackalloc JValue [1];
				__args [0] = new JValue (native_action);
				// Dispatch choice as in the other members: virtual for the exact type, nonvirtual
				// for subclasses.
				if (GetType () == ThresholdType)
					JNIEnv.CallVoidMethod (Handle, id_handleAction_Ljava_lang_String_, __args);
				else
					JNIEnv.CallNonvirtualVoidMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "handleAction", "(Ljava/lang/String;)V"), __args);
			} finally {
				// Releases the string reference made above, once the call has finished or failed.
				JNIEnv.DeleteLocalRef (native_action);
			}
		}

		/// <summary>
		/// Cached callback delegate for handleExit, the only wrapped method here that returns a
		/// boolean.
		/// </summary>
		static Delegate cb_handleExit_Ljava_lang_String_;
		#pragma warning disable 0169
		/// <summary>
		/// The Func ends in bool so the delegate's return type matches the Z result in the JNI
		/// signature.
		/// </summary>
		static Delegate GetHandleExit_Ljava_lang_String_Handler ()
		{
			if (cb_handleExit_Ljava_lang_String_ == null)
				cb_handleExit_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, bool>) n_HandleExit_Ljava_lang_String_);
			return cb_handleExit_Ljava_lang_String_;
		}

		/// <summary>
		/// Converts the borrowed string handle, calls the managed member and hands its boolean back
		/// to Java unchanged.
		/// </summary>
		static bool n_HandleExit_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_flexViewCloseApiPlacementID)
		{
			global::Com.Vungle.Warren.Presenter.WebAdPresenter __this = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Presenter.WebAdPresenter> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			string flexViewCloseApiPlacementID = JNIEnv.GetString (native_flexViewCloseApiPlacementID, JniHandleOwnership.DoNotTransfer);
			bool __ret = __this.HandleExit (flexViewCloseApiPlacementID);
			return __ret;
		}
#pragma warning restore 0169

		/// <summary>
		/// Method ID for handleExit.
		/// </summary>
		static IntPtr id_handleExit_Ljava_lang_String_;
		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.presenter']/class[@name='WebAdPresenter']/method[@name='handleExit' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		[Register ("handleExit", "(Ljava/lang/String;)Z", "GetHandleExit_Ljava_lang_String_Handler")]
		public virtual unsafe bool HandleExit (string flexViewCloseApiPlacementID)
		{
			// Looked up once, using the signature that includes the boolean return.
			if (id_handleExit_Ljava_lang_String_ == IntPtr.Zero)
				id_handleExit_Ljava_lang_String_ = JNIEnv.GetMethodID (class_ref, "handleExit", "(Ljava/lang/String;)Z");
			// Local reference owned by this method and released in the finally block.
			IntPtr native_flexViewCloseApiPlacementID = JNIEnv.NewString (flexViewCloseApiPlacementID);
			try {
				JValue* __args = stackalloc JValue [1];
				__args [0] = new JValue (native_flexViewCloseApiPlacementID);
				// The result is captured inside the try, so the finally block deletes the string
				// reference before the value reaches the caller.
				bool __ret;
				// CallBooleanMethod and its nonvirtual form return the Java boolean as a managed
				// bool.
				if (GetType () == ThresholdType)
					__ret = JNIEnv.CallBooleanMethod  (Handle, id_handleExit_Ljava_lang_String_, __args);
				else
					__ret = JNIEnv.CallNonvirtualBooleanMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "handleExit", "(Ljava/lang/String;)Z"), __args);
				return __ret;
			} finally {
				// Runs on both normal return and exception, so the string reference never outlives
				// the call.
				JNIEnv.DeleteLocalRef (native_flexViewCloseApiPlacementID);
			}
		}

		/// <summary>
		/// Cached callback delegate for initializeViewabilityTracker.
		/// </summary>
		static Delegate cb_initializeViewabilityTracker_ILandroid_widget_VideoView_;
		#pragma warning disable 0169
		/// <summary>
		/// The int in the delegate shape passes the Java int through as a value, with no handle
		/// conversion.
		/// </summary>
		static Delegate GetInitializeViewabilityTracker_ILandroid_widget_VideoView_Handler ()
		{
			if (cb_initializeViewabilityTracker_ILandroid_widget_VideoView_ == null)
				cb_initializeViewabilityTracker_ILandroid_widget_VideoView_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, int, IntPtr>) n_InitializeViewabilityTracker_ILandroid_widget_VideoView_);
			return cb_initializeViewabilityTracker_ILandroid_widget_VideoView_;
		}

		/// <summary>
		/// Wraps the borrowed VideoView handle, then calls the managed member with the duration
		/// unchanged.
		/// </summary>
		static void n_InitializeViewabilityTracker_ILandroid_widget_VideoView_ (IntPtr jnienv, IntPtr native__this, int videoDuration, IntPtr native_videoView)
		{
			global::Com.Vungle.Warren.Presenter.WebAdPresenter __this = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Presenter.WebAdPresenter> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Android.Widget.VideoView videoView = global::Java.Lang.Object.GetObject<global::Android.Widget.VideoView> (native_videoView, JniHandleOwnership.DoNotTransfer);
			__this.InitializeViewabilityTracker (videoDuration, videoView);
		}
#pragma warning restore 0169

		/// <summary>
		/// Method ID for initializeViewabilityTracker.
		/// </summary>
		static IntPtr id_initializeViewabilityTracker_ILandroid_widget_VideoView_;
		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.presenter']/class[@name='WebAdPresenter']/method[@name='initializeViewabilityTracker' and count(parameter)=2 and parameter[1][@type='int'] and parameter[2][@type='android.widget.VideoView']]"
		[Register ("initializeViewabilityTracker", "(ILandroid/widget/VideoView;)V", "GetInitializeViewabilityTracker_ILandroid_widget_VideoView_Handler")]
		public virtual unsafe void InitializeViewabilityTracker (int videoDuration, global::Android.Widget.VideoView videoView)
		{
			// One-time lookup; the signature lists the int before the VideoView.
			if (id_initializeViewabilityTracker_ILandroid_widget_VideoView_ == IntPtr.Zero)
				id_initializeViewabilityTracker_ILandroid_widget_VideoView_ = JNIEnv.GetMethodID (class_ref, "initializeViewabilityTracker", "(ILandroid/widget/VideoView;)V");
			// Two slots, filled in the same order as the Java parameters; swapping them would hand
			// the int where an object is expected.
			JValue* __args = stackalloc JValue [2];
			// The duration is copied as a plain value; no range check is made before it reaches
			// Java.
			__args [0] = new JValue (videoDuration);
			__args [1] = new JValue (videoView);
			// Dispatch choice by runtime type, as elsewhere.
			if (GetType () == ThresholdType)
				JNIEnv.CallVoidMethod  (Handle, id_initializeViewabilityTracker_ILandroid_widget_VideoView_, __args);
			else
				JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "initializeViewabilityTracker", "(ILandroid/widget/VideoView;)V"), __args);
		}

		/// <summary>
		/// Cached callback delegate for notifyPropertiesChanged.
		/// </summary>
		static Delegate cb_notifyPropertiesChanged;
		#pragma warning disable 0169
		/// <summary>
		/// Parameterless shape: only the environment and object handles.
		/// </summary>
		static Delegate GetNotifyPropertiesChangedHandler ()
		{
			if (cb_notifyPropertiesChanged == null)
				cb_notifyPropertiesChanged = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_NotifyPropertiesChanged);
			return cb_notifyPropertiesChanged;
		}

		/// <summary>
		/// Java calls this for a managed override of NotifyPropertiesChanged; there is nothing to
		/// convert apart from the object itself.
		/// </summary>
		static void n_NotifyPropertiesChanged (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Vungle.Warren.Presenter.WebAdPresenter __this = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Presenter.WebAdPresenter> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.NotifyPropertiesChanged ();
		}
#pragma warning restore 0169

		/// <summary>
		/// Method ID for notifyPropertiesChanged.
		/// </summary>
		static IntPtr id_notifyPropertiesChanged;
		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.presenter']/class[@name='WebAdPresenter']/method[@name='notifyPropertiesChanged' and count(parameter)=0]"
		[Register ("notifyPropertiesChanged", "()V", "GetNotifyPropertiesChangedHandler")]
		public virtual void NotifyPropertiesChanged ()
		{
			// One-time lookup of the method ID.
			if (id_notifyPropertiesChanged == IntPtr.Zero)
				id_notifyPropertiesChanged = JNIEnv.GetMethodID (class_ref, "notifyPropertiesChanged", "()V");
			
			// With no arguments, no JValue buffer is allocated and the argument-less call
			// overloads are used.
			if (GetType () == ThresholdType)
				JNIEnv.CallVoidMethod  (Handle, id_notifyPropertiesChanged);
			else
				JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "notifyPropertiesChanged", "()V"));
		}

		/// <summary>
		/// Cached callback delegate for onProgressUpdate.
		/// </summary>
		static Delegate cb_onProgressUpdate_I;
		#pragma warning disable 0169
		/// <summary>
		/// The delegate takes the progress as an int value.
		/// </summary>
		static Delegate GetOnProgressUpdate_IHandler ()
		{
			if (cb_onProgressUpdate_I == null)
				cb_onProgressUpdate_I = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, int>) n_OnProgressUpdate_I);
			return cb_onProgressUpdate_I;
		}

		/// <summary>
		/// Passes the Java int straight to the managed member.
		/// </summary>
		static void n_OnProgressUpdate_I (IntPtr jnienv, IntPtr native__this, int progress)
		{
			global::Com.Vungle.Warren.Presenter.WebAdPresenter __this = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Presenter.WebAdPresenter> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.OnProgressUpdate (progress);
		}
#pragma warning restore 0169

		/// <summary>
		/// Method ID for onProgressUpdate.
		/// </summary>
		static IntPtr id_onProgressUpdate_I;
		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.presenter']/class[@name='WebAdPresenter']/method[@name='onProgressUpdate' and count(parameter)=1 and parameter[1][@type='int']]"
		[Register ("onProgressUpdate", "(I)V", "GetOnProgressUpdate_IHandler")]
		public virtual unsafe void OnProgressUpdate (int progress)
		{
			// Looked up once.
			if (id_onProgressUpdate_I == IntPtr.Zero)
				id_onProgressUpdate_I = JNIEnv.GetMethodID (class_ref, "onProgressUpdate", "(I)V");
			// Single value slot; progress is passed as given, so any range rule is left to the
			// Java side.
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (progress);
			// Virtual call for the exact type, nonvirtual call for subclasses.
			if (GetType () == ThresholdType)
				JNIEnv.CallVoidMethod  (Handle, id_onProgressUpdate_I, __args);
			else
				JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "onProgressUpdate", "(I)V"), __args);
		}

		/// <summary>
		/// Cached callback delegate for play.
		/// </summary>
		static Delegate cb_play;
		#pragma warning disable 0169
		/// <summary>
		/// Parameterless delegate, created once.
		/// </summary>
		static Delegate GetPlayHandler ()
		{
			if (cb_play == null)
				cb_play = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_Play);
			return cb_play;
		}

		/// <summary>
		/// Java calls this for a managed override of Play.
		/// </summary>
		static void n_Play (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Vungle.Warren.Presenter.WebAdPresenter __this = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Presenter.WebAdPresenter> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.Play ();
		}
#pragma warning restore 0169

		/// <summary>
		/// Method ID for play.
		/// </summary>
		static IntPtr id_play;
		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.presenter']/class[@name='WebAdPresenter']/method[@name='play' and count(parameter)=0]"
		[Register ("play", "()V", "GetPlayHandler")]
		public virtual void Play ()
		{
			// One-time lookup.
			if (id_play == IntPtr.Zero)
				id_play = JNIEnv.GetMethodID (class_ref, "play", "()V");
			
			// No arguments, so the call goes without a JValue buffer.
			if (GetType () == ThresholdType)
				JNIEnv.CallVoidMethod  (Handle, id_play);
			else
				JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "play", "()V"));
		}

		/// <summary>
		/// Cached callback delegate for prepare.
		/// </summary>
		static Delegate cb_prepare_Landroid_os_Bundle_;
		#pragma warning disable 0169
		/// <summary>
		/// Same three-handle shape as the other Bundle-taking callbacks.
		/// </summary>
		static Delegate GetPrepare_Landroid_os_Bundle_Handler ()
		{
			if (cb_prepare_Landroid_os_Bundle_ == null)
				cb_prepare_Landroid_os_Bundle_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_Prepare_Landroid_os_Bundle_);
			return cb_prepare_Landroid_os_Bundle_;
		}

		/// <summary>
		/// Wraps the borrowed Bundle and calls Prepare; the wrapper does not own the Java
		/// reference.
		/// </summary>
		static void n_Prepare_Landroid_os_Bundle_ (IntPtr jnienv, IntPtr native__this, IntPtr native_savedState)
		{
			global::Com.Vungle.Warren.Presenter.WebAdPresenter __this = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Presenter.WebAdPresenter> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Android.OS.Bundle savedState = global::Java.Lang.Object.GetObject<global::Android.OS.Bundle> (native_savedState, JniHandleOwnership.DoNotTransfer);
			__this.Prepare (savedState);
		}
#pragma warning restore 0169

		/// <summary>
		/// Method ID for prepare.
		/// </summary>
		static IntPtr id_prepare_Landroid_os_Bundle_;
		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.presenter']/class[@name='WebAdPresenter']/method[@name='prepare' and count(parameter)=1 and parameter[1][@type='android.os.Bundle']]"
		[Register ("prepare", "(Landroid/os/Bundle;)V", "GetPrepare_Landroid_os_Bundle_Handler")]
		public virtual unsafe void Prepare (global::Android.OS.Bundle savedState)
		{
			// Looked up once and reused.
			if (id_prepare_Landroid_os_Bundle_ == IntPtr.Zero)
				id_prepare_Landroid_os_Bundle_ = JNIEnv.GetMethodID (class_ref, "prepare", "(Landroid/os/Bundle;)V");
			// Single slot holding the Bundle's handle.
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (savedState);
			// Dispatch choice by runtime type.
			if (GetType () == ThresholdType)
				JNIEnv.CallVoidMethod  (Handle, id_prepare_Landroid_os_Bundle_, __args);
			else
				JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "prepare", "(Landroid/os/Bundle;)V"), __args);
		}

		/// <summary>
		/// Cached callback delegate for reportAction.
		/// </summary>
		static Delegate cb_reportAction_Ljava_lang_String_Ljava_lang_String_;
		#pragma warning disable 0169
		/// <summary>
		/// Four-handle shape: environment, object and the two strings.
		/// </summary>
		static Delegate GetReportAction_Ljava_lang_String_Ljava_lang_String_Handler ()
		{
			if (cb_reportAction_Ljava_lang_String_Ljava_lang_String_ == null)
				cb_reportAction_Ljava_lang_String_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr, IntPtr>) n_ReportAction_Ljava_lang_String_Ljava_lang_String_);
			return cb_reportAction_Ljava_lang_String_Ljava_lang_String_;
		}

		/// <summary>
		/// Converts both borrowed string handles in parameter order and calls ReportAction.
		/// </summary>
		static void n_ReportAction_Ljava_lang_String_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_action, IntPtr native_value)
		{
			global::Com.Vungle.Warren.Presenter.WebAdPresenter __this = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Presenter.WebAdPresenter> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			string action = JNIEnv.GetString (native_action, JniHandleOwnership.DoNotTransfer);
			string value = JNIEnv.GetString (native_value, JniHandleOwnership.DoNotTransfer);
			__this.ReportAction (action, value);
		}
#pragma warning restore 0169

		/// <summary>
		/// Method ID for reportAction.
		/// </summary>
		static IntPtr id_reportAction_Ljava_lang_String_Ljava_lang_String_;
		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.presenter']/class[@name='WebAdPresenter']/method[@name='reportAction' and count(parameter)=2 and parameter[1][@type='java.lang.String'] and parameter[2][@type='java.lang.String']]"
		[Register ("reportAction", "(Ljava/lang/String;Ljava/lang/String;)V", "GetReportAction_Ljava_lang_String_Ljava_lang_String_Handler")]
		public virtual unsafe void ReportAction (string action, string value)
		{
			// One-time lookup; the signature takes two strings, action first.
			if (id_reportAction_Ljava_lang_String_Ljava_lang_String_ == IntPtr.Zero)
				id_reportAction_Ljava_lang_String_Ljava_lang_String_ = JNIEnv.GetMethodID (class_ref, "reportAction", "(Ljava/lang/String;Ljava/lang/String;)V");
			// Both strings become local references owned by this method. Their order here is the
			// order they take in the argument slots.
			IntPtr native_action = JNIEnv.NewString (action);
			IntPtr native_value = JNIEnv.NewString (value);
			// The try covers the call so that both references are released even if Java throws.
			try {
				// Two slots: action first, value second, as the Java parameters expect.
				JValue* __args = stackalloc JValue [2];
				__args [0] = new JValue (native_action);
				__args [1] = new JValue (native_value);
				// Virtual or nonvirtual dispatch, as in the other members.
				if (GetType () == ThresholdType)
					JNIEnv.CallVoidMethod (Handle, id_reportAction_Ljava_lang_String_Ljava_lang_String_, __args);
				else
					JNIEnv.CallNonvirtualVoidMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "reportAction", "(Ljava/lang/String;Ljava/lang/String;)V"), __args);
			} finally {
				// Deletes both local references once the call is done.
				JNIEnv.DeleteLocalRef (native_action);
				JNIEnv.DeleteLocalRef (native_value);
			}
		}

		/// <summary>
		/// Cached callback delegate for reportError.
		/// </summary>
		static Delegate cb_reportError_Ljava_lang_String_;
		#pragma warning disable 0169
		/// <summary>
		/// Created once and reused.
		/// </summary>
		static Delegate GetReportError_Ljava_lang_String_Handler ()
		{
			if (cb_reportError_Ljava_lang_String_ == null)
				cb_reportError_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_ReportError_Ljava_lang_String_);
			return cb_reportError_Ljava_lang_String_;
		}

		/// <summary>
		/// Converts the borrowed error string and calls the managed member.
		/// </summary>
		static void n_ReportError_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_error)
		{
			global::Com.Vungle.Warren.Presenter.WebAdPresenter __this = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Presenter.WebAdPresenter> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			string error = JNIEnv.GetString (native_error, JniHandleOwnership.DoNotTransfer);
			__this.ReportError (error);
		}
#pragma warning restore 0169

		/// <summary>
		/// Method ID for reportError.
		/// </summary>
		static IntPtr id_reportError_Ljava_lang_String_;
		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.presenter']/class[@name='WebAdPresenter']/method[@name='reportError' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		[Register ("reportError", "(Ljava/lang/String;)V", "GetReportError_Ljava_lang_String_Handler")]
		public virtual unsafe void ReportError (string error)
		{
			// Looked up once.
			if (id_reportError_Ljava_lang_String_ == IntPtr.Zero)
				id_reportError_Ljava_lang_String_ = JNIEnv.GetMethodID (class_ref, "reportError", "(Ljava/lang/String;)V");
			// Local reference for the error text, released in the finally block.
			IntPtr native_error = JNIEnv.NewString (error);
			try {
				JValue* __args = stackalloc JValue [1];
				__args [0] = new JValue (native_error);
				// Dispatch by runtime type.
				if (GetType () == ThresholdType)
					JNIEnv.CallVoidMethod (Handle, id_reportError_Ljava_lang_String_, __args);
				else
					JNIEnv.CallNonvirtualVoidMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "reportError", "(Ljava/lang/String;)V"), __args);
			} finally {
				// Releases the string whether or not the Java call succeeded.
				JNIEnv.DeleteLocalRef (native_error);
			}
		}

		/// <summary>
		/// Cached callback delegate for restoreFromSave.
		/// </summary>
		static Delegate cb_restoreFromSave_Landroid_os_Bundle_;
		#pragma warning disable 0169
		/// <summary>
		/// Created once; same shape as the other Bundle callbacks.
		/// </summary>
		static Delegate GetRestoreFromSave_Landroid_os_Bundle_Handler ()
		{
			if (cb_restoreFromSave_Landroid_os_Bundle_ == null)
				cb_restoreFromSave_Landroid_os_Bundle_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_RestoreFromSave_Landroid_os_Bundle_);
			return cb_restoreFromSave_Landroid_os_Bundle_;
		}

		/// <summary>
		/// Wraps the borrowed Bundle and forwards it to RestoreFromSave.
		/// </summary>
		static void n_RestoreFromSave_Landroid_os_Bundle_ (IntPtr jnienv, IntPtr native__this, IntPtr native_savedState)
		{
			global::Com.Vungle.Warren.Presenter.WebAdPresenter __this = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Presenter.WebAdPresenter> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Android.OS.Bundle savedState = global::Java.Lang.Object.GetObject<global::Android.OS.Bundle> (native_savedState, JniHandleOwnership.DoNotTransfer);
			__this.RestoreFromSave (savedState);
		}
#pragma warning restore 0169

		/// <summary>
		/// Method ID for restoreFromSave.
		/// </summary>
		static IntPtr id_restoreFromSave_Landroid_os_Bundle_;
		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.presenter']/class[@name='WebAdPresenter']/method[@name='restoreFromSave' and count(parameter)=1 and parameter[1][@type='android.os.Bundle']]"
		[Register ("restoreFromSave", "(Landroid/os/Bundle;)V", "GetRestoreFromSave_Landroid_os_Bundle_Handler")]
		public virtual unsafe void RestoreFromSave (global::Android.OS.Bundle savedState)
		{
			// One-time lookup.
			if (id_restoreFromSave_Landroid_os_Bundle_ == IntPtr.Zero)
				id_restoreFromSave_Landroid_os_Bundle_ = JNIEnv.GetMethodID (class_ref, "restoreFromSave", "(Landroid/os/Bundle;)V");
			// Single slot holding the Bundle handle.
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (savedState);
			// Dispatch by runtime type.
			if (GetType () == ThresholdType)
				JNIEnv.CallVoidMethod  (Handle, id_restoreFromSave_Landroid_os_Bundle_, __args);
			else
				JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "restoreFromSave", "(Landroid/os/Bundle;)V"), __args);
		}

		/// <summary>
		/// Cached callback delegate for setAdVisibility.
		/// </summary>
		static Delegate cb_setAdVisibility_Z;
		#pragma warning disable 0169
		/// <summary>
		/// The delegate receives the JNI boolean as a managed bool.
		/// </summary>
		static Delegate GetSetAdVisibility_ZHandler ()
		{
			if (cb_setAdVisibility_Z == null)
				cb_setAdVisibility_Z = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, bool>) n_SetAdVisibility_Z);
			return cb_setAdVisibility_Z;
		}

		/// <summary>
		/// Forwards the visibility flag unchanged to the managed member.
		/// </summary>
		static void n_SetAdVisibility_Z (IntPtr jnienv, IntPtr native__this, bool isViewable)
		{
			global::Com.Vungle.Warren.Presenter.WebAdPresenter __this = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Presenter.WebAdPresenter> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.SetAdVisibility (isViewable);
		}
#pragma warning restore 0169

		/// <summary>
		/// Method ID for setAdVisibility.
		/// </summary>
		static IntPtr id_setAdVisibility_Z;
		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.presenter']/class[@name='WebAdPresenter']/method[@name='setAdVisibility' and count(parameter)=1 and parameter[1][@type='boolean']]"
		[Register ("setAdVisibility", "(Z)V", "GetSetAdVisibility_ZHandler")]
		public virtual unsafe void SetAdVisibility (bool isViewable)
		{
			// Looked up once.
			if (id_setAdVisibility_Z == IntPtr.Zero)
				id_setAdVisibility_Z = JNIEnv.GetMethodID (class_ref, "setAdVisibility", "(Z)V");
			// Single slot; the bool is stored as a JNI boolean value.
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (isViewable);
			// Dispatch by runtime type.
			if (GetType () == ThresholdType)
				JNIEnv.CallVoidMethod  (Handle, id_setAdVisibility_Z, __args);
			else
				JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "setAdVisibility", "(Z)V"), __args);
		}

		/// <summary>
		/// Cached callback delegate for setDirectDownloadAdapter.
		/// </summary>
		static Delegate cb_setDirectDownloadAdapter_Lcom_vungle_warren_DirectDownloadAdapter_;
		#pragma warning disable 0169
		/// <summary>
		/// Created once and reused.
		/// </summary>
		static Delegate GetSetDirectDownloadAdapter_Lcom_vungle_warren_DirectDownloadAdapter_Handler ()
		{
			if (cb_setDirectDownloadAdapter_Lcom_vungle_warren_DirectDownloadAdapter_ == null)
				cb_setDirectDownloadAdapter_Lcom_vungle_warren_DirectDownloadAdapter_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_SetDirectDownloadAdapter_Lcom_vungle_warren_DirectDownloadAdapter_);
			return cb_setDirectDownloadAdapter_Lcom_vungle_warren_DirectDownloadAdapter_;
		}

		/// <summary>
		/// The argument is resolved as the DirectDownloadAdapter class, not an interface, so the
		/// Java object has to be of that class or a subclass of it.
		/// </summary>
		static void n_SetDirectDownloadAdapter_Lcom_vungle_warren_DirectDownloadAdapter_ (IntPtr jnienv, IntPtr native__this, IntPtr native_directDownloadAdapter)
		{
			global::Com.Vungle.Warren.Presenter.WebAdPresenter __this = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Presenter.WebAdPresenter> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Com.Vungle.Warren.DirectDownloadAdapter directDownloadAdapter = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.DirectDownloadAdapter> (native_directDownloadAdapter, JniHandleOwnership.DoNotTransfer);
			__this.SetDirectDownloadAdapter (directDownloadAdapter);
		}
#pragma warning restore 0169

		/// <summary>
		/// Method ID for setDirectDownloadAdapter.
		/// </summary>
		static IntPtr id_setDirectDownloadAdapter_Lcom_vungle_warren_DirectDownloadAdapter_;
		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.presenter']/class[@name='WebAdPresenter']/method[@name='setDirectDownloadAdapter' and count(parameter)=1 and parameter[1][@type='com.vungle.warren.DirectDownloadAdapter']]"
		[Register ("setDirectDownloadAdapter", "(Lcom/vungle/warren/DirectDownloadAdapter;)V", "GetSetDirectDownloadAdapter_Lcom_vungle_warren_DirectDownloadAdapter_Handler")]
		public virtual unsafe void SetDirectDownloadAdapter (global::Com.Vungle.Warren.DirectDownloadAdapter directDownloadAdapter)
		{
			// One-time lookup.
			if (id_setDirectDownloadAdapter_Lcom_vungle_warren_DirectDownloadAdapter_ == IntPtr.Zero)
				id_setDirectDownloadAdapter_Lcom_vungle_warren_DirectDownloadAdapter_ = JNIEnv.GetMethodID (class_ref, "setDirectDownloadAdapter", "(Lcom/vungle/warren/DirectDownloadAdapter;)V");
			// Single slot holding the adapter's handle.
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (directDownloadAdapter);
			// Dispatch by runtime type.
			if (GetType () == ThresholdType)
				JNIEnv.CallVoidMethod  (Handle, id_setDirectDownloadAdapter_Lcom_vungle_warren_DirectDownloadAdapter_, __args);
			else
				JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "setDirectDownloadAdapter", "(Lcom/vungle/warren/DirectDownloadAdapter;)V"), __args);
		}

		/// <summary>
		/// Cached callback delegate for setEventListener.
		/// </summary>
		static Delegate cb_setEventListener_Lcom_vungle_warren_presenter_AdvertisementPresenter_EventListener_;
		#pragma warning disable 0169
		/// <summary>
		/// Created once; the listener arrives as a raw handle.
		/// </summary>
		static Delegate GetSetEventListener_Lcom_vungle_warren_presenter_AdvertisementPresenter_EventListener_Handler ()
		{
			if (cb_setEventListener_Lcom_vungle_warren_presenter_AdvertisementPresenter_EventListener_ == null)
				cb_setEventListener_Lcom_vungle_warren_presenter_AdvertisementPresenter_EventListener_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_SetEventListener_Lcom_vungle_warren_presenter_AdvertisementPresenter_EventListener_);
			return cb_setEventListener_Lcom_vungle_warren_presenter_AdvertisementPresenter_EventListener_;
		}

		/// <summary>
		/// Resolves the borrowed handle as the nested listener interface before forwarding it.
		/// </summary>
		static void n_SetEventListener_Lcom_vungle_warren_presenter_AdvertisementPresenter_EventListener_ (IntPtr jnienv, IntPtr native__this, IntPtr native_listener)
		{
			global::Com.Vungle.Warren.Presenter.WebAdPresenter __this = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Presenter.WebAdPresenter> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Com.Vungle.Warren.Presenter.IAdvertisementPresenterEventListener listener = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Presenter.IAdvertisementPresenterEventListener> (native_listener, JniHandleOwnership.DoNotTransfer);
			__this.SetEventListener (listener);
		}
#pragma warning restore 0169

		/// <summary>
		/// Method ID for setEventListener; the $ in the Java signature marks the nested listener
		/// type.
		/// </summary>
		static IntPtr id_setEventListener_Lcom_vungle_warren_presenter_AdvertisementPresenter_EventListener_;
		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.presenter']/class[@name='WebAdPresenter']/method[@name='setEventListener' and count(parameter)=1 and parameter[1][@type='com.vungle.warren.presenter.AdvertisementPresenter.EventListener']]"
		[Register ("setEventListener", "(Lcom/vungle/warren/presenter/AdvertisementPresenter$EventListener;)V", "GetSetEventListener_Lcom_vungle_warren_presenter_AdvertisementPresenter_EventListener_Handler")]
		public virtual unsafe void SetEventListener (global::Com.Vungle.Warren.Presenter.IAdvertisementPresenterEventListener listener)
		{
			// Looked up once.
			if (id_setEventListener_Lcom_vungle_warren_presenter_AdvertisementPresenter_EventListener_ == IntPtr.Zero)
				id_setEventListener_Lcom_vungle_warren_presenter_AdvertisementPresenter_EventListener_ = JNIEnv.GetMethodID (class_ref, "setEventListener", "(Lcom/vungle/warren/presenter/AdvertisementPresenter$EventListener;)V");
			// Single slot holding the listener's handle. The events below call this method with
			// their shared implementor, and with null once it is empty.
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (listener);
			// Dispatch by runtime type.
			if (GetType () == ThresholdType)
				JNIEnv.CallVoidMethod  (Handle, id_setEventListener_Lcom_vungle_warren_presenter_AdvertisementPresenter_EventListener_, __args);
			else
				JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "setEventListener", "(Lcom/vungle/warren/presenter/AdvertisementPresenter$EventListener;)V"), __args);
		}

		/// <summary>
		/// Cached callback delegate for stop.
		/// </summary>
		static Delegate cb_stop_ZZ;
		#pragma warning disable 0169
		/// <summary>
		/// Two bools in the delegate shape, matching the two boolean parameters.
		/// </summary>
		static Delegate GetStop_ZZHandler ()
		{
			if (cb_stop_ZZ == null)
				cb_stop_ZZ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, bool, bool>) n_Stop_ZZ);
			return cb_stop_ZZ;
		}

		/// <summary>
		/// Forwards both flags in the order Java sent them.
		/// </summary>
		static void n_Stop_ZZ (IntPtr jnienv, IntPtr native__this, bool isChangingConfigurations, bool isFinishing)
		{
			global::Com.Vungle.Warren.Presenter.WebAdPresenter __this = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Presenter.WebAdPresenter> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.Stop (isChangingConfigurations, isFinishing);
		}
#pragma warning restore 0169

		/// <summary>
		/// Method ID for stop.
		/// </summary>
		static IntPtr id_stop_ZZ;
		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.presenter']/class[@name='WebAdPresenter']/method[@name='stop' and count(parameter)=2 and parameter[1][@type='boolean'] and parameter[2][@type='boolean']]"
		[Register ("stop", "(ZZ)V", "GetStop_ZZHandler")]
		public virtual unsafe void Stop (bool isChangingConfigurations, bool isFinishing)
		{
			// Looked up once.
			if (id_stop_ZZ == IntPtr.Zero)
				id_stop_ZZ = JNIEnv.GetMethodID (class_ref, "stop", "(ZZ)V");
			// Two slots, isChangingConfigurations first and isFinishing second; the order must
			// match the Java parameters, since both are the same type and a swap would not be
			// caught.
			JValue* __args = stackalloc JValue [2];
			__args [0] = new JValue (isChangingConfigurations);
			__args [1] = new JValue (isFinishing);
			// Dispatch by runtime type.
			if (GetType () == ThresholdType)
				JNIEnv.CallVoidMethod  (Handle, id_stop_ZZ, __args);
			else
				JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "stop", "(ZZ)V"), __args);
		}

		/// <summary>
		/// Cached callback delegate for stopViewabilityTracker.
		/// </summary>
		static Delegate cb_stopViewabilityTracker;
		#pragma warning disable 0169
		/// <summary>
		/// Parameterless delegate, created once.
		/// </summary>
		static Delegate GetStopViewabilityTrackerHandler ()
		{
			if (cb_stopViewabilityTracker == null)
				cb_stopViewabilityTracker = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_StopViewabilityTracker);
			return cb_stopViewabilityTracker;
		}

		/// <summary>
		/// Java calls this for a managed override of StopViewabilityTracker.
		/// </summary>
		static void n_StopViewabilityTracker (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Vungle.Warren.Presenter.WebAdPresenter __this = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Presenter.WebAdPresenter> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.StopViewabilityTracker ();
		}
#pragma warning restore 0169

		/// <summary>
		/// Method ID for stopViewabilityTracker.
		/// </summary>
		static IntPtr id_stopViewabilityTracker;
		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.presenter']/class[@name='WebAdPresenter']/method[@name='stopViewabilityTracker' and count(parameter)=0]"
		[Register ("stopViewabilityTracker", "()V", "GetStopViewabilityTrackerHandler")]
		public virtual void StopViewabilityTracker ()
		{
			// One-time lookup.
			if (id_stopViewabilityTracker == IntPtr.Zero)
				id_stopViewabilityTracker = JNIEnv.GetMethodID (class_ref, "stopViewabilityTracker", "()V");
			
			// No arguments, so no JValue buffer is needed.
			if (GetType () == ThresholdType)
				JNIEnv.CallVoidMethod  (Handle, id_stopViewabilityTracker);
			else
				JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "stopViewabilityTracker", "()V"));
		}

		/// <summary>
		/// Weak reference to the listener implementor that the Error and Next events share. It is
		/// weak so that this field alone does not keep the implementor alive. EventHelper reads and
		/// replaces it through ref.
		/// </summary>
		WeakReference weak_implementor_SetEventListener;

		/// <summary>
		/// On add, EventHelper reuses the live implementor or creates one with the factory below
		/// and installs it through SetEventListener, then attaches the handler to its error
		/// callback.
		/// </summary>
		public event global::System.EventHandler<global::Com.Vungle.Warren.Presenter.ErrorEventArgs> Error {
			add {
				global::Java.Interop.EventHelper.AddEventHandler<global::Com.Vungle.Warren.Presenter.IAdvertisementPresenterEventListener, global::Com.Vungle.Warren.Presenter.IAdvertisementPresenterEventListenerImplementor> (
						ref weak_implementor_SetEventListener,
						__CreateIAdvertisementPresenterEventListenerImplementor,
						SetEventListener,
						__h => __h.OnErrorHandler += value);
			}
			// On remove, the handler is detached. When __IsEmpty reports that no handlers remain,
			// SetEventListener(null) removes the listener from the Java object.
			remove {
				global::Java.Interop.EventHelper.RemoveEventHandler<global::Com.Vungle.Warren.Presenter.IAdvertisementPresenterEventListener, global::Com.Vungle.Warren.Presenter.IAdvertisementPresenterEventListenerImplementor> (
						ref weak_implementor_SetEventListener,
						global::Com.Vungle.Warren.Presenter.IAdvertisementPresenterEventListenerImplementor.__IsEmpty,
						__v => SetEventListener (null),
						__h => __h.OnErrorHandler -= value);
			}
		}

		/// <summary>
		/// Uses the same implementor and weak field as Error, so subscribing to both events
		/// installs only one listener. Removing every Next handler leaves the listener in place
		/// while Error still has one.
		/// </summary>
		public event global::System.EventHandler<global::Com.Vungle.Warren.Presenter.NextEventArgs> Next {
			add {
				global::Java.Interop.EventHelper.AddEventHandler<global::Com.Vungle.Warren.Presenter.IAdvertisementPresenterEventListener, global::Com.Vungle.Warren.Presenter.IAdvertisementPresenterEventListenerImplementor> (
						ref weak_implementor_SetEventListener,
						__CreateIAdvertisementPresenterEventListenerImplementor,
						SetEventListener,
						__h => __h.OnNextHandler += value);
			}
			// Same removal path as Error: the listener is cleared only once both events have no
			// handlers.
			remove {
				global::Java.Interop.EventHelper.RemoveEventHandler<global::Com.Vungle.Warren.Presenter.IAdvertisementPresenterEventListener, global::Com.Vungle.Warren.Presenter.IAdvertisementPresenterEventListenerImplementor> (
						ref weak_implementor_SetEventListener,
						global::Com.Vungle.Warren.Presenter.IAdvertisementPresenterEventListenerImplementor.__IsEmpty,
						__v => SetEventListener (null),
						__h => __h.OnNextHandler -= value);
			}
		}

		/// <summary>
		/// Factory used by both events when no live implementor exists; it passes this presenter to
		/// the implementor.
		/// </summary>
		global::Com.Vungle.Warren.Presenter.IAdvertisementPresenterEventListenerImplementor __CreateIAdvertisementPresenterEventListenerImplementor ()
		{
			return new global::Com.Vungle.Warren.Presenter.IAdvertisementPresenterEventListenerImplementor (this);
		}
	}
}
