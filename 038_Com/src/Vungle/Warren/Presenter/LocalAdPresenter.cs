/*
 * Exposes the Java presenter class com.vungle.warren.presenter.LocalAdPresenter to managed code
 * through JNI, in both directions. Each public managed method looks up and caches a Java method
 * ID, packs its arguments into a JValue array and calls the Java method on the wrapped handle.
 * Each paired static n_ method is the entry point Java uses to call back into the managed virtual
 * method, so a managed subclass can override Java behaviour. The Get...Handler methods named in
 * the Register attributes lazily build and cache the delegates for those entry points. The Error
 * and Next events share one listener implementor, which is installed through SetEventListener and
 * cleared once it has no handlers left.
 */
using System;
using System.IO;
using System.Text;

using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace Com.Vungle.Warren.Presenter {
	// Metadata.xml XPath class reference: path="/api/package[@name='com.vungle.warren.presenter']/class[@name='LocalAdPresenter']"
	[global::Android.Runtime.Register ("com/vungle/warren/presenter/LocalAdPresenter", DoNotGenerateAcw=true)]
	public class LocalAdPresenter : global::Java.Lang.Object, global::Com.Vungle.Warren.Presenter.IAdvertisementPresenter, global::Com.Vungle.Warren.UI.JavascriptBridge.IActionHandler {

		/// <summary>
		/// Cached JNI class reference for the Java class. It starts as zero and is filled by the
		/// first read of class_ref.
		/// </summary>
		internal static new IntPtr java_class_handle;
		/// <summary>
		/// FindClass takes the field by ref, so the class lookup happens on first access and the
		/// cached handle is reused afterwards; every method ID lookup below goes through this
		/// property.
		/// </summary>
		internal static new IntPtr class_ref {
			get {
				// The class name here must match the one in the Register attribute on the class,
				// or every method ID lookup resolves against the wrong class.
				return JNIEnv.FindClass ("com/vungle/warren/presenter/LocalAdPresenter", ref java_class_handle);
			}
		}

		/// <summary>
		/// Class used for nonvirtual calls when the managed instance is a subclass; pointing it at
		/// this class makes such calls run the Java implementation declared here instead of
		/// dispatching back to a managed override.
		/// </summary>
		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		/// <summary>
		/// Compared with GetType() in every method: equality means the object is exactly this
		/// wrapper, so a normal virtual JNI call is used; any other type means a managed subclass,
		/// which takes the nonvirtual path.
		/// </summary>
		protected override global::System.Type ThresholdType {
			get { return typeof (LocalAdPresenter); }
		}

		/// <summary>
		/// Wraps a Java object that already exists; transfer says whether this wrapper takes over
		/// the JNI reference or leaves it with the caller.
		/// </summary>
		protected LocalAdPresenter (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		/// <summary>
		/// Cached delegate for the Java-to-managed getWebViewClient entry point, null until its
		/// handler method is first asked for it.
		/// </summary>
		static Delegate cb_getWebViewClient;
#pragma warning disable 0169
		/// <summary>
		/// Named in the Register attribute on WebViewClient, so the runtime can find the entry
		/// point Java calls. Keeping the delegate in a static field means it is built once and
		/// stays referenced for as long as Java may call it.
		/// </summary>
		static Delegate GetGetWebViewClientHandler ()
		{
			// The cast fixes the delegate shape to (env, instance) returning a handle, matching a
			// Java getter with no parameters; CreateDelegate wraps it for calls that arrive from
			// Java.
			if (cb_getWebViewClient == null)
				cb_getWebViewClient = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetWebViewClient);
			return cb_getWebViewClient;
		}

		/// <summary>
		/// Java calls this when getWebViewClient reaches managed code. The peer is looked up with
		/// DoNotTransfer because the reference belongs to the Java caller.
		/// </summary>
		static IntPtr n_GetWebViewClient (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Vungle.Warren.Presenter.LocalAdPresenter __this = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Presenter.LocalAdPresenter> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// ToLocalJniHandle makes a fresh local reference for the return value, which Java then
			// owns.
			return JNIEnv.ToLocalJniHandle (__this.WebViewClient);
		}
#pragma warning restore 0169

		/// <summary>
		/// Method ID for getWebViewClient, resolved once against class_ref; zero means it has not
		/// been looked up yet.
		/// </summary>
		static IntPtr id_getWebViewClient;
		/// <summary>
		/// Returns the Java presenter's WebViewClient as a managed object. TransferLocalRef hands
		/// the local reference produced by the call over to the wrapper, so it is released exactly
		/// once instead of lingering in the local reference table.
		/// </summary>
		public virtual unsafe global::Android.Webkit.WebViewClient WebViewClient {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.presenter']/class[@name='LocalAdPresenter']/method[@name='getWebViewClient' and count(parameter)=0]"
			[Register ("getWebViewClient", "()Landroid/webkit/WebViewClient;", "GetGetWebViewClientHandler")]
			get {
				// Lazy lookup: the first call pays for GetMethodID and later calls reuse the
				// stored ID.
				if (id_getWebViewClient == IntPtr.Zero)
					id_getWebViewClient = JNIEnv.GetMethodID (class_ref, "getWebViewClient", "()Landroid/webkit/WebViewClient;");
				// Exact type: virtual call through the cached ID. Subclass: nonvirtual call to
				// this class's Java method, whose ID is looked up again on every call instead of
				// cached. This way a managed override that calls base reaches the Java code rather
				// than recursing into itself.
				if (GetType () == ThresholdType)
					return global::Java.Lang.Object.GetObject<global::Android.Webkit.WebViewClient> (JNIEnv.CallObjectMethod  (Handle, id_getWebViewClient), JniHandleOwnership.TransferLocalRef);
				else
					return global::Java.Lang.Object.GetObject<global::Android.Webkit.WebViewClient> (JNIEnv.CallNonvirtualObjectMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getWebViewClient", "()Landroid/webkit/WebViewClient;")), JniHandleOwnership.TransferLocalRef);
			}
		}

		/// <summary>
		/// Delegate cache for the attach entry point, filled by the handler below on first request.
		/// </summary>
		static Delegate cb_attach_Lcom_vungle_warren_ui_AdView_;
#pragma warning disable 0169
		static Delegate GetAttach_Lcom_vungle_warren_ui_AdView_Handler ()
		{
			if (cb_attach_Lcom_vungle_warren_ui_AdView_ == null)
				cb_attach_Lcom_vungle_warren_ui_AdView_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_Attach_Lcom_vungle_warren_ui_AdView_);
			return cb_attach_Lcom_vungle_warren_ui_AdView_;
		}

		/// <summary>
		/// Entry point for Java calls to attach. It turns the native AdView handle into its managed
		/// IAdView peer with DoNotTransfer, since the caller keeps the reference, and dispatches to
		/// the virtual Attach so a managed override runs.
		/// </summary>
		static void n_Attach_Lcom_vungle_warren_ui_AdView_ (IntPtr jnienv, IntPtr native__this, IntPtr native_adView)
		{
			global::Com.Vungle.Warren.Presenter.LocalAdPresenter __this = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Presenter.LocalAdPresenter> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Com.Vungle.Warren.UI.IAdView p0 = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.UI.IAdView> (native_adView, JniHandleOwnership.DoNotTransfer);
			__this.Attach (p0);
		}
#pragma warning restore 0169

		/// <summary>
		/// Cached method ID for attach(AdView).
		/// </summary>
		static IntPtr id_attach_Lcom_vungle_warren_ui_AdView_;
		/// <summary>
		/// Hands the AdView to the Java presenter. The argument goes into a one-slot JValue array,
		/// matching the single parameter in the signature (Lcom/vungle/warren/ui/AdView;)V.
		/// </summary>
		[Register ("attach", "(Lcom/vungle/warren/ui/AdView;)V", "GetAttach_Lcom_vungle_warren_ui_AdView_Handler")]
		public virtual unsafe void Attach (global::Com.Vungle.Warren.UI.IAdView adView)
		{
			if (id_attach_Lcom_vungle_warren_ui_AdView_ == IntPtr.Zero)
				id_attach_Lcom_vungle_warren_ui_AdView_ = JNIEnv.GetMethodID (class_ref, "attach", "(Lcom/vungle/warren/ui/AdView;)V");
			// stackalloc keeps the argument buffer on the stack for this call only; the pointer
			// use is why the method is marked unsafe.
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (adView);
			// Same exact-type versus subclass split as in WebViewClient; every method below
			// repeats it.
			if (GetType () == ThresholdType)
				JNIEnv.CallVoidMethod  (Handle, id_attach_Lcom_vungle_warren_ui_AdView_, __args);
			else
				JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "attach", "(Lcom/vungle/warren/ui/AdView;)V"), __args);
		}

		/// <summary>
		/// Delegate cache for the generateSaveState entry point.
		/// </summary>
		static Delegate cb_generateSaveState_Landroid_os_Bundle_;
#pragma warning disable 0169
		static Delegate GetGenerateSaveState_Landroid_os_Bundle_Handler ()
		{
			if (cb_generateSaveState_Landroid_os_Bundle_ == null)
				cb_generateSaveState_Landroid_os_Bundle_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_GenerateSaveState_Landroid_os_Bundle_);
			return cb_generateSaveState_Landroid_os_Bundle_;
		}

		/// <summary>
		/// Java passes a Bundle. Its managed peer is looked up without taking ownership and handed
		/// on unchanged to the virtual GenerateSaveState.
		/// </summary>
		static void n_GenerateSaveState_Landroid_os_Bundle_ (IntPtr jnienv, IntPtr native__this, IntPtr native_savedState)
		{
			global::Com.Vungle.Warren.Presenter.LocalAdPresenter __this = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Presenter.LocalAdPresenter> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Android.OS.Bundle p0 = global::Java.Lang.Object.GetObject<global::Android.OS.Bundle> (native_savedState, JniHandleOwnership.DoNotTransfer);
			__this.GenerateSaveState (p0);
		}
#pragma warning restore 0169

		static IntPtr id_generateSaveState_Landroid_os_Bundle_;
		/// <summary>
		/// Forwards the Bundle to Java generateSaveState. The Bundle's own reference is passed, not
		/// a copy, so whatever the Java side does to it can be seen by the caller afterwards.
		/// </summary>
		[Register ("generateSaveState", "(Landroid/os/Bundle;)V", "GetGenerateSaveState_Landroid_os_Bundle_Handler")]
		public virtual unsafe void GenerateSaveState (global::Android.OS.Bundle savedState)
		{
			if (id_generateSaveState_Landroid_os_Bundle_ == IntPtr.Zero)
				id_generateSaveState_Landroid_os_Bundle_ = JNIEnv.GetMethodID (class_ref, "generateSaveState", "(Landroid/os/Bundle;)V");
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (savedState);
			if (GetType () == ThresholdType)
				JNIEnv.CallVoidMethod  (Handle, id_generateSaveState_Landroid_os_Bundle_, __args);
			else
				JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "generateSaveState", "(Landroid/os/Bundle;)V"), __args);
		}

		/// <summary>
		/// Delegate cache for the handleAction entry point.
		/// </summary>
		static Delegate cb_handleAction_Ljava_lang_String_;
#pragma warning disable 0169
		static Delegate GetHandleAction_Ljava_lang_String_Handler ()
		{
			if (cb_handleAction_Ljava_lang_String_ == null)
				cb_handleAction_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_HandleAction_Ljava_lang_String_);
			return cb_handleAction_Ljava_lang_String_;
		}

		/// <summary>
		/// Entry point for Java handleAction calls. GetString copies the Java string into a managed
		/// string without freeing the caller's reference, and then the virtual HandleAction runs.
		/// </summary>
		static void n_HandleAction_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_action)
		{
			global::Com.Vungle.Warren.Presenter.LocalAdPresenter __this = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Presenter.LocalAdPresenter> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			string p0 = JNIEnv.GetString (native_action, JniHandleOwnership.DoNotTransfer);
			__this.HandleAction (p0);
		}
#pragma warning restore 0169

		static IntPtr id_handleAction_Ljava_lang_String_;
		/// <summary>
		/// Sends an action string to Java handleAction, the method this class provides for the
		/// JavascriptBridge action handler interface it implements.
		/// </summary>
		[Register ("handleAction", "(Ljava/lang/String;)V", "GetHandleAction_Ljava_lang_String_Handler")]
		public virtual unsafe void HandleAction (string action)
		{
			if (id_handleAction_Ljava_lang_String_ == IntPtr.Zero)
				id_handleAction_Ljava_lang_String_ = JNIEnv.GetMethodID (class_ref, "handleAction", "(Ljava/lang/String;)V");
			// NewString creates a JNI local reference. The finally block deletes it whether the
			// Java call returns or throws, so repeated calls do not pile up local references.
			IntPtr native_action = JNIEnv.NewString (action);
			try {
				JValue* __args = stackalloc JValue [1];
				__args [0] = new JValue (native_action);
				if (GetType () == ThresholdType)
					JNIEnv.CallVoidMethod  (Handle, id_handleAction_Ljava_lang_String_, __args);
				else
					JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "handleAction", "(Ljava/lang/String;)V"), __args);
			} finally {
				JNIEnv.DeleteLocalRef (native_action);
			}
		}

		/// <summary>
		/// Delegate cache for handleExit. Its delegate type returns bool, so the Java caller
		/// receives the managed result.
		/// </summary>
		static Delegate cb_handleExit_Ljava_lang_String_;
#pragma warning disable 0169
		static Delegate GetHandleExit_Ljava_lang_String_Handler ()
		{
			if (cb_handleExit_Ljava_lang_String_ == null)
				cb_handleExit_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, bool>) n_HandleExit_Ljava_lang_String_);
			return cb_handleExit_Ljava_lang_String_;
		}

		/// <summary>
		/// Returns the managed HandleExit result straight back to Java as its boolean.
		/// </summary>
		static bool n_HandleExit_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_flexViewCloseApiPlacementID)
		{
			global::Com.Vungle.Warren.Presenter.LocalAdPresenter __this = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Presenter.LocalAdPresenter> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			string p0 = JNIEnv.GetString (native_flexViewCloseApiPlacementID, JniHandleOwnership.DoNotTransfer);
			bool __ret = __this.HandleExit (p0);
			return __ret;
		}
#pragma warning restore 0169

		static IntPtr id_handleExit_Ljava_lang_String_;
		/// <summary>
		/// Passes the placement ID to Java handleExit and returns its result. The signature
		/// (Ljava/lang/String;)Z means one string in and one boolean out.
		/// </summary>
		[Register ("handleExit", "(Ljava/lang/String;)Z", "GetHandleExit_Ljava_lang_String_Handler")]
		public virtual unsafe bool HandleExit (string flexViewCloseApiPlacementID)
		{
			if (id_handleExit_Ljava_lang_String_ == IntPtr.Zero)
				id_handleExit_Ljava_lang_String_ = JNIEnv.GetMethodID (class_ref, "handleExit", "(Ljava/lang/String;)Z");
			IntPtr native_flexViewCloseApiPlacementID = JNIEnv.NewString (flexViewCloseApiPlacementID);
			try {
				JValue* __args = stackalloc JValue [1];
				__args [0] = new JValue (native_flexViewCloseApiPlacementID);
				// __ret is assigned inside the try block, so the local string reference is deleted
				// in finally after the result has been read but before it is returned.
				bool __ret;
				if (GetType () == ThresholdType)
					__ret = JNIEnv.CallBooleanMethod  (Handle, id_handleExit_Ljava_lang_String_, __args);
				else
					__ret = JNIEnv.CallNonvirtualBooleanMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "handleExit", "(Ljava/lang/String;)Z"), __args);
				return __ret;
			} finally {
				JNIEnv.DeleteLocalRef (native_flexViewCloseApiPlacementID);
			}
		}

		/// <summary>
		/// Delegate cache for initializeViewabilityTracker. Its delegate receives the duration as a
		/// plain int with no conversion.
		/// </summary>
		static Delegate cb_initializeViewabilityTracker_ILandroid_widget_VideoView_;
#pragma warning disable 0169
		static Delegate GetInitializeViewabilityTracker_ILandroid_widget_VideoView_Handler ()
		{
			if (cb_initializeViewabilityTracker_ILandroid_widget_VideoView_ == null)
				cb_initializeViewabilityTracker_ILandroid_widget_VideoView_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, int, IntPtr>) n_InitializeViewabilityTracker_ILandroid_widget_VideoView_);
			return cb_initializeViewabilityTracker_ILandroid_widget_VideoView_;
		}

		/// <summary>
		/// The int arrives by value, so only the VideoView handle needs a peer lookup.
		/// </summary>
		static void n_InitializeViewabilityTracker_ILandroid_widget_VideoView_ (IntPtr jnienv, IntPtr native__this, int videoDuration, IntPtr native_videoView)
		{
			global::Com.Vungle.Warren.Presenter.LocalAdPresenter __this = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Presenter.LocalAdPresenter> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Android.Widget.VideoView p1 = global::Java.Lang.Object.GetObject<global::Android.Widget.VideoView> (native_videoView, JniHandleOwnership.DoNotTransfer);
			__this.InitializeViewabilityTracker (videoDuration, p1);
		}
#pragma warning restore 0169

		static IntPtr id_initializeViewabilityTracker_ILandroid_widget_VideoView_;
		/// <summary>
		/// Calls Java initializeViewabilityTracker with a duration and a VideoView.
		/// </summary>
		[Register ("initializeViewabilityTracker", "(ILandroid/widget/VideoView;)V", "GetInitializeViewabilityTracker_ILandroid_widget_VideoView_Handler")]
		public virtual unsafe void InitializeViewabilityTracker (int videoDuration, global::Android.Widget.VideoView videoView)
		{
			if (id_initializeViewabilityTracker_ILandroid_widget_VideoView_ == IntPtr.Zero)
				id_initializeViewabilityTracker_ILandroid_widget_VideoView_ = JNIEnv.GetMethodID (class_ref, "initializeViewabilityTracker", "(ILandroid/widget/VideoView;)V");
			// Two slots filled in signature order: slot 0 holds the int for I, and slot 1 holds
			// the VideoView. Swapping them would pass the wrong JNI types to the method.
			JValue* __args = stackalloc JValue [2];
			__args [0] = new JValue (videoDuration);
			__args [1] = new JValue (videoView);
			if (GetType () == ThresholdType)
				JNIEnv.CallVoidMethod  (Handle, id_initializeViewabilityTracker_ILandroid_widget_VideoView_, __args);
			else
				JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "initializeViewabilityTracker", "(ILandroid/widget/VideoView;)V"), __args);
		}

		/// <summary>
		/// Delegate cache for notifyPropertiesChanged, a call with no arguments.
		/// </summary>
		static Delegate cb_notifyPropertiesChanged;
#pragma warning disable 0169
		static Delegate GetNotifyPropertiesChangedHandler ()
		{
			if (cb_notifyPropertiesChanged == null)
				cb_notifyPropertiesChanged = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_NotifyPropertiesChanged);
			return cb_notifyPropertiesChanged;
		}

		/// <summary>
		/// Java entry point for notifyPropertiesChanged. Only the peer has to be resolved before
		/// dispatch.
		/// </summary>
		static void n_NotifyPropertiesChanged (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Vungle.Warren.Presenter.LocalAdPresenter __this = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Presenter.LocalAdPresenter> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.NotifyPropertiesChanged ();
		}
#pragma warning restore 0169

		static IntPtr id_notifyPropertiesChanged;
		/// <summary>
		/// There are no parameters, so no JValue array is built and the argument-less
		/// CallVoidMethod overloads are used.
		/// </summary>
		[Register ("notifyPropertiesChanged", "()V", "GetNotifyPropertiesChangedHandler")]
		public virtual unsafe void NotifyPropertiesChanged ()
		{
			if (id_notifyPropertiesChanged == IntPtr.Zero)
				id_notifyPropertiesChanged = JNIEnv.GetMethodID (class_ref, "notifyPropertiesChanged", "()V");
			if (GetType () == ThresholdType)
				JNIEnv.CallVoidMethod  (Handle, id_notifyPropertiesChanged);
			else
				JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "notifyPropertiesChanged", "()V"));
		}

		/// <summary>
		/// Delegate cache for the onProgressUpdate entry point.
		/// </summary>
		static Delegate cb_onProgressUpdate_I;
#pragma warning disable 0169
		static Delegate GetOnProgressUpdate_IHandler ()
		{
			if (cb_onProgressUpdate_I == null)
				cb_onProgressUpdate_I = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, int>) n_OnProgressUpdate_I);
			return cb_onProgressUpdate_I;
		}

		static void n_OnProgressUpdate_I (IntPtr jnienv, IntPtr native__this, int progress)
		{
			global::Com.Vungle.Warren.Presenter.LocalAdPresenter __this = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Presenter.LocalAdPresenter> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.OnProgressUpdate (progress);
		}
#pragma warning restore 0169

		static IntPtr id_onProgressUpdate_I;
		/// <summary>
		/// Forwards an int progress value to Java onProgressUpdate. Nothing on this side checks its
		/// range, so a value such as -1 reaches Java unchanged.
		/// </summary>
		[Register ("onProgressUpdate", "(I)V", "GetOnProgressUpdate_IHandler")]
		public virtual unsafe void OnProgressUpdate (int progress)
		{
			if (id_onProgressUpdate_I == IntPtr.Zero)
				id_onProgressUpdate_I = JNIEnv.GetMethodID (class_ref, "onProgressUpdate", "(I)V");
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (progress);
			if (GetType () == ThresholdType)
				JNIEnv.CallVoidMethod  (Handle, id_onProgressUpdate_I, __args);
			else
				JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "onProgressUpdate", "(I)V"), __args);
		}

		/// <summary>
		/// Delegate cache for the play entry point.
		/// </summary>
		static Delegate cb_play;
#pragma warning disable 0169
		static Delegate GetPlayHandler ()
		{
			if (cb_play == null)
				cb_play = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_Play);
			return cb_play;
		}

		static void n_Play (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Vungle.Warren.Presenter.LocalAdPresenter __this = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Presenter.LocalAdPresenter> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.Play ();
		}
#pragma warning restore 0169

		static IntPtr id_play;
		/// <summary>
		/// Like NotifyPropertiesChanged, this takes no arguments and uses the argument-less call
		/// overloads.
		/// </summary>
		[Register ("play", "()V", "GetPlayHandler")]
		public virtual unsafe void Play ()
		{
			if (id_play == IntPtr.Zero)
				id_play = JNIEnv.GetMethodID (class_ref, "play", "()V");
			if (GetType () == ThresholdType)
				JNIEnv.CallVoidMethod  (Handle, id_play);
			else
				JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "play", "()V"));
		}

		/// <summary>
		/// Delegate cache for the prepare entry point.
		/// </summary>
		static Delegate cb_prepare_Landroid_os_Bundle_;
#pragma warning disable 0169
		static Delegate GetPrepare_Landroid_os_Bundle_Handler ()
		{
			if (cb_prepare_Landroid_os_Bundle_ == null)
				cb_prepare_Landroid_os_Bundle_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_Prepare_Landroid_os_Bundle_);
			return cb_prepare_Landroid_os_Bundle_;
		}

		static void n_Prepare_Landroid_os_Bundle_ (IntPtr jnienv, IntPtr native__this, IntPtr native_savedState)
		{
			global::Com.Vungle.Warren.Presenter.LocalAdPresenter __this = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Presenter.LocalAdPresenter> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Android.OS.Bundle p0 = global::Java.Lang.Object.GetObject<global::Android.OS.Bundle> (native_savedState, JniHandleOwnership.DoNotTransfer);
			__this.Prepare (p0);
		}
#pragma warning restore 0169

		static IntPtr id_prepare_Landroid_os_Bundle_;
		/// <summary>
		/// Passes a Bundle to Java prepare. Nothing on this side checks it for null before building
		/// the JValue.
		/// </summary>
		[Register ("prepare", "(Landroid/os/Bundle;)V", "GetPrepare_Landroid_os_Bundle_Handler")]
		public virtual unsafe void Prepare (global::Android.OS.Bundle savedState)
		{
			if (id_prepare_Landroid_os_Bundle_ == IntPtr.Zero)
				id_prepare_Landroid_os_Bundle_ = JNIEnv.GetMethodID (class_ref, "prepare", "(Landroid/os/Bundle;)V");
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (savedState);
			if (GetType () == ThresholdType)
				JNIEnv.CallVoidMethod  (Handle, id_prepare_Landroid_os_Bundle_, __args);
			else
				JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "prepare", "(Landroid/os/Bundle;)V"), __args);
		}

		/// <summary>
		/// Delegate cache for reportAction. Its delegate takes two string handles after the env and
		/// instance pointers.
		/// </summary>
		static Delegate cb_reportAction_Ljava_lang_String_Ljava_lang_String_;
#pragma warning disable 0169
		static Delegate GetReportAction_Ljava_lang_String_Ljava_lang_String_Handler ()
		{
			if (cb_reportAction_Ljava_lang_String_Ljava_lang_String_ == null)
				cb_reportAction_Ljava_lang_String_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr, IntPtr>) n_ReportAction_Ljava_lang_String_Ljava_lang_String_);
			return cb_reportAction_Ljava_lang_String_Ljava_lang_String_;
		}

		/// <summary>
		/// Both string handles are copied to managed strings and passed to the virtual ReportAction
		/// in the same order as the Java parameters.
		/// </summary>
		static void n_ReportAction_Ljava_lang_String_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_action, IntPtr native_value)
		{
			global::Com.Vungle.Warren.Presenter.LocalAdPresenter __this = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Presenter.LocalAdPresenter> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			string p0 = JNIEnv.GetString (native_action, JniHandleOwnership.DoNotTransfer);
			string p1 = JNIEnv.GetString (native_value, JniHandleOwnership.DoNotTransfer);
			__this.ReportAction (p0, p1);
		}
#pragma warning restore 0169

		static IntPtr id_reportAction_Ljava_lang_String_Ljava_lang_String_;
		/// <summary>
		/// Sends an action name and its value to Java reportAction as two Java strings.
		/// </summary>
		[Register ("reportAction", "(Ljava/lang/String;Ljava/lang/String;)V", "GetReportAction_Ljava_lang_String_Ljava_lang_String_Handler")]
		public virtual unsafe void ReportAction (string action, string value)
		{
			if (id_reportAction_Ljava_lang_String_Ljava_lang_String_ == IntPtr.Zero)
				id_reportAction_Ljava_lang_String_Ljava_lang_String_ = JNIEnv.GetMethodID (class_ref, "reportAction", "(Ljava/lang/String;Ljava/lang/String;)V");
			// Two local references are created before the try block and both are deleted in
			// finally. Slot 0 carries action and slot 1 carries value, matching the two String
			// parameters in the signature.
			IntPtr native_action = JNIEnv.NewString (action);
			IntPtr native_value = JNIEnv.NewString (value);
			try {
				JValue* __args = stackalloc JValue [2];
				__args [0] = new JValue (native_action);
				__args [1] = new JValue (native_value);
				if (GetType () == ThresholdType)
					JNIEnv.CallVoidMethod  (Handle, id_reportAction_Ljava_lang_String_Ljava_lang_String_, __args);
				else
					JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "reportAction", "(Ljava/lang/String;Ljava/lang/String;)V"), __args);
			} finally {
				JNIEnv.DeleteLocalRef (native_action);
				JNIEnv.DeleteLocalRef (native_value);
			}
		}

		/// <summary>
		/// Delegate cache for the reportError entry point.
		/// </summary>
		static Delegate cb_reportError_Ljava_lang_String_;
#pragma warning disable 0169
		static Delegate GetReportError_Ljava_lang_String_Handler ()
		{
			if (cb_reportError_Ljava_lang_String_ == null)
				cb_reportError_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_ReportError_Ljava_lang_String_);
			return cb_reportError_Ljava_lang_String_;
		}

		static void n_ReportError_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_error)
		{
			global::Com.Vungle.Warren.Presenter.LocalAdPresenter __this = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Presenter.LocalAdPresenter> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			string p0 = JNIEnv.GetString (native_error, JniHandleOwnership.DoNotTransfer);
			__this.ReportError (p0);
		}
#pragma warning restore 0169

		static IntPtr id_reportError_Ljava_lang_String_;
		/// <summary>
		/// Sends one error message to Java reportError. As in HandleAction, its local string
		/// reference is freed in finally.
		/// </summary>
		[Register ("reportError", "(Ljava/lang/String;)V", "GetReportError_Ljava_lang_String_Handler")]
		public virtual unsafe void ReportError (string error)
		{
			if (id_reportError_Ljava_lang_String_ == IntPtr.Zero)
				id_reportError_Ljava_lang_String_ = JNIEnv.GetMethodID (class_ref, "reportError", "(Ljava/lang/String;)V");
			IntPtr native_error = JNIEnv.NewString (error);
			try {
				JValue* __args = stackalloc JValue [1];
				__args [0] = new JValue (native_error);
				if (GetType () == ThresholdType)
					JNIEnv.CallVoidMethod  (Handle, id_reportError_Ljava_lang_String_, __args);
				else
					JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "reportError", "(Ljava/lang/String;)V"), __args);
			} finally {
				JNIEnv.DeleteLocalRef (native_error);
			}
		}

		/// <summary>
		/// Delegate cache for reportMute. Its delegate carries the JNI boolean as a managed bool.
		/// </summary>
		static Delegate cb_reportMute_Z;
#pragma warning disable 0169
		static Delegate GetReportMute_ZHandler ()
		{
			if (cb_reportMute_Z == null)
				cb_reportMute_Z = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, bool>) n_ReportMute_Z);
			return cb_reportMute_Z;
		}

		static void n_ReportMute_Z (IntPtr jnienv, IntPtr native__this, bool muted)
		{
			global::Com.Vungle.Warren.Presenter.LocalAdPresenter __this = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Presenter.LocalAdPresenter> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.ReportMute (muted);
		}
#pragma warning restore 0169

		static IntPtr id_reportMute_Z;
		/// <summary>
		/// Passes the muted flag to Java reportMute as the single Z parameter.
		/// </summary>
		[Register ("reportMute", "(Z)V", "GetReportMute_ZHandler")]
		public virtual unsafe void ReportMute (bool muted)
		{
			if (id_reportMute_Z == IntPtr.Zero)
				id_reportMute_Z = JNIEnv.GetMethodID (class_ref, "reportMute", "(Z)V");
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (muted);
			if (GetType () == ThresholdType)
				JNIEnv.CallVoidMethod  (Handle, id_reportMute_Z, __args);
			else
				JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "reportMute", "(Z)V"), __args);
		}

		/// <summary>
		/// Delegate cache for the restoreFromSave entry point.
		/// </summary>
		static Delegate cb_restoreFromSave_Landroid_os_Bundle_;
#pragma warning disable 0169
		static Delegate GetRestoreFromSave_Landroid_os_Bundle_Handler ()
		{
			if (cb_restoreFromSave_Landroid_os_Bundle_ == null)
				cb_restoreFromSave_Landroid_os_Bundle_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_RestoreFromSave_Landroid_os_Bundle_);
			return cb_restoreFromSave_Landroid_os_Bundle_;
		}

		static void n_RestoreFromSave_Landroid_os_Bundle_ (IntPtr jnienv, IntPtr native__this, IntPtr native_savedState)
		{
			global::Com.Vungle.Warren.Presenter.LocalAdPresenter __this = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Presenter.LocalAdPresenter> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Android.OS.Bundle p0 = global::Java.Lang.Object.GetObject<global::Android.OS.Bundle> (native_savedState, JniHandleOwnership.DoNotTransfer);
			__this.RestoreFromSave (p0);
		}
#pragma warning restore 0169

		static IntPtr id_restoreFromSave_Landroid_os_Bundle_;
		/// <summary>
		/// Hands a Bundle to Java restoreFromSave; it takes the same Bundle type as
		/// GenerateSaveState and Prepare.
		/// </summary>
		[Register ("restoreFromSave", "(Landroid/os/Bundle;)V", "GetRestoreFromSave_Landroid_os_Bundle_Handler")]
		public virtual unsafe void RestoreFromSave (global::Android.OS.Bundle savedState)
		{
			if (id_restoreFromSave_Landroid_os_Bundle_ == IntPtr.Zero)
				id_restoreFromSave_Landroid_os_Bundle_ = JNIEnv.GetMethodID (class_ref, "restoreFromSave", "(Landroid/os/Bundle;)V");
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (savedState);
			if (GetType () == ThresholdType)
				JNIEnv.CallVoidMethod  (Handle, id_restoreFromSave_Landroid_os_Bundle_, __args);
			else
				JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "restoreFromSave", "(Landroid/os/Bundle;)V"), __args);
		}

		/// <summary>
		/// Delegate cache for the setAdVisibility entry point.
		/// </summary>
		static Delegate cb_setAdVisibility_Z;
#pragma warning disable 0169
		static Delegate GetSetAdVisibility_ZHandler ()
		{
			if (cb_setAdVisibility_Z == null)
				cb_setAdVisibility_Z = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, bool>) n_SetAdVisibility_Z);
			return cb_setAdVisibility_Z;
		}

		static void n_SetAdVisibility_Z (IntPtr jnienv, IntPtr native__this, bool isViewable)
		{
			global::Com.Vungle.Warren.Presenter.LocalAdPresenter __this = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Presenter.LocalAdPresenter> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.SetAdVisibility (isViewable);
		}
#pragma warning restore 0169

		static IntPtr id_setAdVisibility_Z;
		/// <summary>
		/// Passes the isViewable flag to Java setAdVisibility as its single Z parameter.
		/// </summary>
		[Register ("setAdVisibility", "(Z)V", "GetSetAdVisibility_ZHandler")]
		public virtual unsafe void SetAdVisibility (bool isViewable)
		{
			if (id_setAdVisibility_Z == IntPtr.Zero)
				id_setAdVisibility_Z = JNIEnv.GetMethodID (class_ref, "setAdVisibility", "(Z)V");
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (isViewable);
			if (GetType () == ThresholdType)
				JNIEnv.CallVoidMethod  (Handle, id_setAdVisibility_Z, __args);
			else
				JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "setAdVisibility", "(Z)V"), __args);
		}

		/// <summary>
		/// Delegate cache for the setDirectDownloadAdapter entry point.
		/// </summary>
		static Delegate cb_setDirectDownloadAdapter_Lcom_vungle_warren_DirectDownloadAdapter_;
#pragma warning disable 0169
		static Delegate GetSetDirectDownloadAdapter_Lcom_vungle_warren_DirectDownloadAdapter_Handler ()
		{
			if (cb_setDirectDownloadAdapter_Lcom_vungle_warren_DirectDownloadAdapter_ == null)
				cb_setDirectDownloadAdapter_Lcom_vungle_warren_DirectDownloadAdapter_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_SetDirectDownloadAdapter_Lcom_vungle_warren_DirectDownloadAdapter_);
			return cb_setDirectDownloadAdapter_Lcom_vungle_warren_DirectDownloadAdapter_;
		}

		/// <summary>
		/// The adapter handle is resolved to its managed DirectDownloadAdapter wrapper before the
		/// virtual setter runs.
		/// </summary>
		static void n_SetDirectDownloadAdapter_Lcom_vungle_warren_DirectDownloadAdapter_ (IntPtr jnienv, IntPtr native__this, IntPtr native_directDownloadAdapter)
		{
			global::Com.Vungle.Warren.Presenter.LocalAdPresenter __this = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Presenter.LocalAdPresenter> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Com.Vungle.Warren.DirectDownloadAdapter p0 = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.DirectDownloadAdapter> (native_directDownloadAdapter, JniHandleOwnership.DoNotTransfer);
			__this.SetDirectDownloadAdapter (p0);
		}
#pragma warning restore 0169

		static IntPtr id_setDirectDownloadAdapter_Lcom_vungle_warren_DirectDownloadAdapter_;
		/// <summary>
		/// Gives the Java presenter a DirectDownloadAdapter object, passing its reference as is.
		/// </summary>
		[Register ("setDirectDownloadAdapter", "(Lcom/vungle/warren/DirectDownloadAdapter;)V", "GetSetDirectDownloadAdapter_Lcom_vungle_warren_DirectDownloadAdapter_Handler")]
		public virtual unsafe void SetDirectDownloadAdapter (global::Com.Vungle.Warren.DirectDownloadAdapter directDownloadAdapter)
		{
			if (id_setDirectDownloadAdapter_Lcom_vungle_warren_DirectDownloadAdapter_ == IntPtr.Zero)
				id_setDirectDownloadAdapter_Lcom_vungle_warren_DirectDownloadAdapter_ = JNIEnv.GetMethodID (class_ref, "setDirectDownloadAdapter", "(Lcom/vungle/warren/DirectDownloadAdapter;)V");
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (directDownloadAdapter);
			if (GetType () == ThresholdType)
				JNIEnv.CallVoidMethod  (Handle, id_setDirectDownloadAdapter_Lcom_vungle_warren_DirectDownloadAdapter_, __args);
			else
				JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "setDirectDownloadAdapter", "(Lcom/vungle/warren/DirectDownloadAdapter;)V"), __args);
		}

		/// <summary>
		/// Delegate cache for the setEventListener entry point.
		/// </summary>
		static Delegate cb_setEventListener_Lcom_vungle_warren_presenter_AdvertisementPresenter_EventListener_;
#pragma warning disable 0169
		static Delegate GetSetEventListener_Lcom_vungle_warren_presenter_AdvertisementPresenter_EventListener_Handler ()
		{
			if (cb_setEventListener_Lcom_vungle_warren_presenter_AdvertisementPresenter_EventListener_ == null)
				cb_setEventListener_Lcom_vungle_warren_presenter_AdvertisementPresenter_EventListener_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_SetEventListener_Lcom_vungle_warren_presenter_AdvertisementPresenter_EventListener_);
			return cb_setEventListener_Lcom_vungle_warren_presenter_AdvertisementPresenter_EventListener_;
		}

		/// <summary>
		/// Resolves the listener handle to the managed IAdvertisementPresenterEventListener
		/// interface before dispatch.
		/// </summary>
		static void n_SetEventListener_Lcom_vungle_warren_presenter_AdvertisementPresenter_EventListener_ (IntPtr jnienv, IntPtr native__this, IntPtr native_listener)
		{
			global::Com.Vungle.Warren.Presenter.LocalAdPresenter __this = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Presenter.LocalAdPresenter> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Com.Vungle.Warren.Presenter.IAdvertisementPresenterEventListener p0 = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Presenter.IAdvertisementPresenterEventListener> (native_listener, JniHandleOwnership.DoNotTransfer);
			__this.SetEventListener (p0);
		}
#pragma warning restore 0169

		static IntPtr id_setEventListener_Lcom_vungle_warren_presenter_AdvertisementPresenter_EventListener_;
		/// <summary>
		/// Installs the listener used by the Java presenter. The Error and Next events below call
		/// this with their shared implementor, and with null when it runs out of handlers. Code
		/// that calls it directly and also uses those events therefore works through the same
		/// setter.
		/// </summary>
		[Register ("setEventListener", "(Lcom/vungle/warren/presenter/AdvertisementPresenter$EventListener;)V", "GetSetEventListener_Lcom_vungle_warren_presenter_AdvertisementPresenter_EventListener_Handler")]
		public virtual unsafe void SetEventListener (global::Com.Vungle.Warren.Presenter.IAdvertisementPresenterEventListener listener)
		{
			if (id_setEventListener_Lcom_vungle_warren_presenter_AdvertisementPresenter_EventListener_ == IntPtr.Zero)
				id_setEventListener_Lcom_vungle_warren_presenter_AdvertisementPresenter_EventListener_ = JNIEnv.GetMethodID (class_ref, "setEventListener", "(Lcom/vungle/warren/presenter/AdvertisementPresenter$EventListener;)V");
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (listener);
			if (GetType () == ThresholdType)
				JNIEnv.CallVoidMethod  (Handle, id_setEventListener_Lcom_vungle_warren_presenter_AdvertisementPresenter_EventListener_, __args);
			else
				JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "setEventListener", "(Lcom/vungle/warren/presenter/AdvertisementPresenter$EventListener;)V"), __args);
		}

		/// <summary>
		/// Delegate cache for stop, whose delegate takes two booleans.
		/// </summary>
		static Delegate cb_stop_ZZ;
#pragma warning disable 0169
		static Delegate GetStop_ZZHandler ()
		{
			if (cb_stop_ZZ == null)
				cb_stop_ZZ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, bool, bool>) n_Stop_ZZ);
			return cb_stop_ZZ;
		}

		/// <summary>
		/// Both flags arrive as managed bools and are passed to Stop in their JNI order.
		/// </summary>
		static void n_Stop_ZZ (IntPtr jnienv, IntPtr native__this, bool isChangingConfigurations, bool isFinishing)
		{
			global::Com.Vungle.Warren.Presenter.LocalAdPresenter __this = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Presenter.LocalAdPresenter> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.Stop (isChangingConfigurations, isFinishing);
		}
#pragma warning restore 0169

		static IntPtr id_stop_ZZ;
		/// <summary>
		/// Calls Java stop with two flags. Slot 0 is isChangingConfigurations and slot 1 is
		/// isFinishing, in the order of the (ZZ)V signature; for example, Stop(true, false) puts
		/// true in slot 0 and false in slot 1.
		/// </summary>
		[Register ("stop", "(ZZ)V", "GetStop_ZZHandler")]
		public virtual unsafe void Stop (bool isChangingConfigurations, bool isFinishing)
		{
			if (id_stop_ZZ == IntPtr.Zero)
				id_stop_ZZ = JNIEnv.GetMethodID (class_ref, "stop", "(ZZ)V");
			JValue* __args = stackalloc JValue [2];
			__args [0] = new JValue (isChangingConfigurations);
			__args [1] = new JValue (isFinishing);
			if (GetType () == ThresholdType)
				JNIEnv.CallVoidMethod  (Handle, id_stop_ZZ, __args);
			else
				JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "stop", "(ZZ)V"), __args);
		}

		/// <summary>
		/// Delegate cache for the stopViewabilityTracker entry point.
		/// </summary>
		static Delegate cb_stopViewabilityTracker;
#pragma warning disable 0169
		static Delegate GetStopViewabilityTrackerHandler ()
		{
			if (cb_stopViewabilityTracker == null)
				cb_stopViewabilityTracker = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_StopViewabilityTracker);
			return cb_stopViewabilityTracker;
		}

		static void n_StopViewabilityTracker (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Vungle.Warren.Presenter.LocalAdPresenter __this = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Presenter.LocalAdPresenter> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.StopViewabilityTracker ();
		}
#pragma warning restore 0169

		static IntPtr id_stopViewabilityTracker;
		/// <summary>
		/// Calls Java stopViewabilityTracker with no arguments; in name it is the counterpart of
		/// InitializeViewabilityTracker.
		/// </summary>
		[Register ("stopViewabilityTracker", "()V", "GetStopViewabilityTrackerHandler")]
		public virtual unsafe void StopViewabilityTracker ()
		{
			if (id_stopViewabilityTracker == IntPtr.Zero)
				id_stopViewabilityTracker = JNIEnv.GetMethodID (class_ref, "stopViewabilityTracker", "()V");
			if (GetType () == ThresholdType)
				JNIEnv.CallVoidMethod  (Handle, id_stopViewabilityTracker);
			else
				JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "stopViewabilityTracker", "()V"));
		}

		/// <summary>
		/// Weak reference to the one listener implementor shared by the Error and Next events.
		/// Because it is weak, this field alone does not keep the implementor alive; the event
		/// helper creates a new one when the reference is empty.
		/// </summary>
		WeakReference weak_implementor_SetEventListener;

		/// <summary>
		/// Adding a handler creates the implementor on first use, installs it with SetEventListener
		/// and adds the handler to its error delegate. Later subscriptions to Error or Next reuse
		/// the same implementor.
		/// </summary>
		public event EventHandler<global::Com.Vungle.Warren.Presenter.ErrorEventArgs> Error {
			add {
				global::Java.Interop.EventHelper.AddEventHandler<global::Com.Vungle.Warren.Presenter.IAdvertisementPresenterEventListener, global::Com.Vungle.Warren.Presenter.IAdvertisementPresenterEventListenerImplementor>(
						ref weak_implementor_SetEventListener,
						__CreateIAdvertisementPresenterEventListenerImplementor,
						SetEventListener,
						__h => __h.OnErrorHandler += value);
			}
			// The handler is removed first, and then __IsEmpty is checked. Once the implementor
			// has no handlers left, SetEventListener(null) detaches it from the Java presenter.
			remove {
				global::Java.Interop.EventHelper.RemoveEventHandler<global::Com.Vungle.Warren.Presenter.IAdvertisementPresenterEventListener, global::Com.Vungle.Warren.Presenter.IAdvertisementPresenterEventListenerImplementor>(
						ref weak_implementor_SetEventListener,
						global::Com.Vungle.Warren.Presenter.IAdvertisementPresenterEventListenerImplementor.__IsEmpty,
						__v => SetEventListener (null),
						__h => __h.OnErrorHandler -= value);
			}
		}

		/// <summary>
		/// Uses the same shared implementor as Error, and a handler added here goes to its next
		/// delegate. Subscribing to Next while Error already has a live implementor adds to that
		/// object instead of creating another.
		/// </summary>
		public event EventHandler<global::Com.Vungle.Warren.Presenter.NextEventArgs> Next {
			add {
				global::Java.Interop.EventHelper.AddEventHandler<global::Com.Vungle.Warren.Presenter.IAdvertisementPresenterEventListener, global::Com.Vungle.Warren.Presenter.IAdvertisementPresenterEventListenerImplementor>(
						ref weak_implementor_SetEventListener,
						__CreateIAdvertisementPresenterEventListenerImplementor,
						SetEventListener,
						__h => __h.OnNextHandler += value);
			}
			// Mirrors the Error remove path: the listener is cleared only when the shared
			// implementor reports that it is empty.
			remove {
				global::Java.Interop.EventHelper.RemoveEventHandler<global::Com.Vungle.Warren.Presenter.IAdvertisementPresenterEventListener, global::Com.Vungle.Warren.Presenter.IAdvertisementPresenterEventListenerImplementor>(
						ref weak_implementor_SetEventListener,
						global::Com.Vungle.Warren.Presenter.IAdvertisementPresenterEventListenerImplementor.__IsEmpty,
						__v => SetEventListener (null),
						__h => __h.OnNextHandler -= value);
			}
		}

		/// <summary>
		/// Factory handed to the event helper. It passes this presenter to the implementor's
		/// constructor and runs only when no live implementor is held.
		/// </summary>
		IAdvertisementPresenterEventListenerImplementor __CreateIAdvertisementPresenterEventListenerImplementor ()
		{
			return new IAdvertisementPresenterEventListenerImplementor (this);
		}
	}
}
