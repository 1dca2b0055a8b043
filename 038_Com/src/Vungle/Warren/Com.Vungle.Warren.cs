/*
 * Wraps three Java classes and one nested Java enum as .NET types so that managed code can create
 * them, call them and, for the non-sealed ones, subclass them through JNI. Each wrapper looks up
 * its Java class by name on first use and keeps the class handle and the method and field IDs in
 * static fields, so each lookup happens once. Calls from managed code go into Java through JNIEnv.
 * When a managed subclass overrides a virtual member, Java calls back through the connector
 * delegate named in that member's Register attribute, which unwraps the JNI handles and invokes
 * the override. ThresholdType and ThresholdClass decide whether a call into Java is dispatched
 * virtually or pinned to the bound Java implementation.
 */
#pragma warning disable 1591

using System;
using Android.Runtime;

namespace Com.Vungle.Warren {
	/// <java-name>com/vungle/warren/AdvertisementPresenterFactory</java-name>
	[global::Android.Runtime.Register ("com/vungle/warren/AdvertisementPresenterFactory", DoNotGenerateAcw=true)]
	public class AdvertisementPresenterFactory : global::Java.Lang.Object {

		/// <summary>
		/// Holds the class reference once JNIEnv.FindClass has resolved it; it stays zero until
		/// class_ref is first read. The new modifier hides the member of the same name on
		/// Java.Lang.Object.
		/// </summary>
		internal  new static IntPtr java_class_handle;
		internal  new static IntPtr class_ref {
			get {
				// Passing the field by ref lets FindClass fill it on the first call and return the
				// stored handle on later calls, instead of searching the class loader every time.
				return JNIEnv.FindClass ("com/vungle/warren/AdvertisementPresenterFactory", ref java_class_handle);
			}
		}

		/// <summary>
		/// This is the Java class whose own implementation a managed subclass reaches when a call
		/// must not dispatch virtually back into managed code.
		/// </summary>
		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		/// <summary>
		/// Member calls compare this with GetType(). If they are equal, the object is exactly this
		/// wrapper and a normal virtual Java call is right. Otherwise a managed subclass exists,
		/// and a virtual Java call would route back to its override and recurse.
		/// </summary>
		protected override global::System.Type ThresholdType {
			get { return typeof (AdvertisementPresenterFactory); }
		}

		/// <summary>
		/// The runtime uses this constructor to wrap a Java object that already exists; transfer
		/// says whether the new wrapper takes over the given reference or leaves it with the
		/// caller.
		/// </summary>
		protected AdvertisementPresenterFactory (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		/// <summary>
		/// Caches the method ID of the Java no-argument constructor, so it is looked up only on the
		/// first construction of the exact base type.
		/// </summary>
		static IntPtr id_ctor;
		[global::Android.Runtime.Register (".ctor", "()V", "")]
		public AdvertisementPresenterFactory () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// A handle can already be present when the managed object is being built as the peer
			// of a Java object created on the Java side. Continuing would create a second Java
			// object.
			if (Handle != IntPtr.Zero)
				return;

			try {
				// For a managed subclass, StartCreateInstance gets the runtime type, so the Java
				// object belongs to the class registered for that subclass and its overridden
				// methods can be called back from Java.
				if (GetType () != typeof (AdvertisementPresenterFactory)) {
					SetHandle (
							JNIEnv.StartCreateInstance (GetType (), "()V"),
							JniHandleOwnership.TransferLocalRef);
					// The handle is set before the Java constructor runs, so any callback made
					// during construction already finds this managed object.
					JNIEnv.FinishCreateInstance (Handle, "()V");
					return;
				}
				// The method ID is fetched only on the first call; later constructions reuse it.
				if (id_ctor == IntPtr.Zero)
					id_ctor = JNIEnv.GetMethodID (class_ref, "<init>", "()V");
				// TransferLocalRef hands the local reference returned by the allocation to this
				// wrapper, which then manages its release.
				SetHandle (
						JNIEnv.StartCreateInstance (class_ref, id_ctor),
						JniHandleOwnership.TransferLocalRef);
				JNIEnv.FinishCreateInstance (Handle, class_ref, id_ctor);
			} finally {
			}
		}


		/// <summary>
		/// Keeps the connector delegate in a static field so that only one is created and it stays
		/// referenced for as long as Java may call through it.
		/// </summary>
		static Delegate cb_getAdPresenter_Ljava_lang_String_Landroid_os_Bundle_Ljava_lang_String_;
#pragma warning disable 0169
		/// <summary>
		/// The Register attribute on GetAdPresenter names this method. The runtime calls it when it
		/// registers native methods for a Java subclass, and it builds the delegate lazily.
		/// </summary>
		static Delegate GetGetAdPresenter_Ljava_lang_String_Landroid_os_Bundle_Ljava_lang_String_Handler ()
		{
			if (cb_getAdPresenter_Ljava_lang_String_Landroid_os_Bundle_Ljava_lang_String_ == null)
				cb_getAdPresenter_Ljava_lang_String_Landroid_os_Bundle_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, IntPtr, IntPtr, IntPtr>) n_GetAdPresenter_Ljava_lang_String_Landroid_os_Bundle_Ljava_lang_String_);
			return cb_getAdPresenter_Ljava_lang_String_Landroid_os_Bundle_Ljava_lang_String_;
		}

		/// <summary>
		/// Java enters managed code here when getAdPresenter is invoked on an object that has a
		/// managed peer. The arguments are read with DoNotTransfer because the Java caller still
		/// owns those references.
		/// </summary>
		static IntPtr n_GetAdPresenter_Ljava_lang_String_Landroid_os_Bundle_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_placementId, IntPtr native_savedInstanceState, IntPtr native_userId)
		{
			global::Com.Vungle.Warren.AdvertisementPresenterFactory __this = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.AdvertisementPresenterFactory> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			string p0 = JNIEnv.GetString (native_placementId, JniHandleOwnership.DoNotTransfer);
			global::Android.OS.Bundle p1 = global::Java.Lang.Object.GetObject<global::Android.OS.Bundle> (native_savedInstanceState, JniHandleOwnership.DoNotTransfer);
			string p2 = JNIEnv.GetString (native_userId, JniHandleOwnership.DoNotTransfer);
			// The call goes through the virtual GetAdPresenter, so a subclass override supplies
			// the result. It is returned to Java as a new local reference.
			IntPtr __ret = JNIEnv.ToLocalJniHandle (__this.GetAdPresenter (p0, p1, p2));
			return __ret;
		}
#pragma warning restore 0169

		/// <summary>
		/// Method ID for getAdPresenter, resolved on the first call from managed code and reused
		/// afterward.
		/// </summary>
		static IntPtr id_getAdPresenter_Ljava_lang_String_Landroid_os_Bundle_Ljava_lang_String_;
		/// <summary>
		/// Binds this member to the Java method of that name and signature and names the connector
		/// used when a subclass overrides it.
		/// </summary>
		[global::Android.Runtime.Register ("getAdPresenter", "(Ljava/lang/String;Landroid/os/Bundle;Ljava/lang/String;)Lcom/vungle/warren/presenter/AdvertisementPresenter;", "GetGetAdPresenter_Ljava_lang_String_Landroid_os_Bundle_Ljava_lang_String_Handler")]
		public unsafe virtual global::Com.Vungle.Warren.Presenter.IAdvertisementPresenter GetAdPresenter (string placementId, global::Android.OS.Bundle savedInstanceState, string userId)
		{
			if (id_getAdPresenter_Ljava_lang_String_Landroid_os_Bundle_Ljava_lang_String_ == IntPtr.Zero)
				id_getAdPresenter_Ljava_lang_String_Landroid_os_Bundle_Ljava_lang_String_ = JNIEnv.GetMethodID (class_ref, "getAdPresenter", "(Ljava/lang/String;Landroid/os/Bundle;Ljava/lang/String;)Lcom/vungle/warren/presenter/AdvertisementPresenter;");
			// Both strings become Java local references before the try block. The finally block
			// frees them whether the Java call returns or throws.
			IntPtr native_placementId = JNIEnv.NewString (placementId);
			IntPtr native_userId = JNIEnv.NewString (userId);
			try {
				// The three JNI arguments sit on the stack in Java parameter order: placementId,
				// savedInstanceState, userId. The Bundle goes in as its own handle.
				JValue* __args = stackalloc JValue [3];
				__args [0] = new JValue (native_placementId);
				__args [1] = new JValue (savedInstanceState);
				__args [2] = new JValue (native_userId);
				global::Com.Vungle.Warren.Presenter.IAdvertisementPresenter __ret;
				// The base wrapper calls getAdPresenter virtually. A subclass instead calls it
				// nonvirtually on ThresholdClass, resolving the method ID there on each call, so
				// the Java implementation runs rather than the override.
				if (GetType () == ThresholdType)
					__ret = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Presenter.IAdvertisementPresenter> (JNIEnv.CallObjectMethod  (Handle, id_getAdPresenter_Ljava_lang_String_Landroid_os_Bundle_Ljava_lang_String_, __args), JniHandleOwnership.TransferLocalRef);
				else
					__ret = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Presenter.IAdvertisementPresenter> (JNIEnv.CallNonvirtualObjectMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getAdPresenter", "(Ljava/lang/String;Landroid/os/Bundle;Ljava/lang/String;)Lcom/vungle/warren/presenter/AdvertisementPresenter;"), __args), JniHandleOwnership.TransferLocalRef);
				// The result is wrapped with TransferLocalRef, so the returned local reference
				// becomes owned by the IAdvertisementPresenter wrapper.
				return __ret;
			} finally {
				// Frees both Java strings, which are needed only for the duration of the call.
				JNIEnv.DeleteLocalRef (native_placementId);
				JNIEnv.DeleteLocalRef (native_userId);
			}
		}

		/// <summary>
		/// Cached connector delegate for saveState, kept referenced in the same way as the
		/// getAdPresenter one.
		/// </summary>
		static Delegate cb_saveState_Landroid_os_Bundle_;
#pragma warning disable 0169
		/// <summary>
		/// The Register attribute on SaveState names this method, and it creates its delegate on
		/// the first request.
		/// </summary>
		static Delegate GetSaveState_Landroid_os_Bundle_Handler ()
		{
			if (cb_saveState_Landroid_os_Bundle_ == null)
				cb_saveState_Landroid_os_Bundle_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_SaveState_Landroid_os_Bundle_);
			return cb_saveState_Landroid_os_Bundle_;
		}

		/// <summary>
		/// Java calls this when saveState is invoked. It wraps the bundle without taking ownership
		/// and passes it to the virtual SaveState, so a subclass override receives it.
		/// </summary>
		static void n_SaveState_Landroid_os_Bundle_ (IntPtr jnienv, IntPtr native__this, IntPtr native_bundle)
		{
			global::Com.Vungle.Warren.AdvertisementPresenterFactory __this = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.AdvertisementPresenterFactory> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Android.OS.Bundle p0 = global::Java.Lang.Object.GetObject<global::Android.OS.Bundle> (native_bundle, JniHandleOwnership.DoNotTransfer);
			__this.SaveState (p0);
		}
#pragma warning restore 0169

		/// <summary>
		/// Method ID for saveState, looked up once and shared by all instances.
		/// </summary>
		static IntPtr id_saveState_Landroid_os_Bundle_;
		[global::Android.Runtime.Register ("saveState", "(Landroid/os/Bundle;)V", "GetSaveState_Landroid_os_Bundle_Handler")]
		public unsafe virtual void SaveState (global::Android.OS.Bundle bundle)
		{
			// Resolves the ID on the first call only.
			if (id_saveState_Landroid_os_Bundle_ == IntPtr.Zero)
				id_saveState_Landroid_os_Bundle_ = JNIEnv.GetMethodID (class_ref, "saveState", "(Landroid/os/Bundle;)V");
			// saveState takes one argument, the bundle, passed as its handle.
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (bundle);
			// Uses the same dispatch rule as GetAdPresenter: a virtual call for the exact type,
			// and a nonvirtual call on ThresholdClass when a managed subclass is calling the base
			// behaviour.
			if (GetType () == ThresholdType)
				JNIEnv.CallVoidMethod  (Handle, id_saveState_Landroid_os_Bundle_, __args);
			else
				JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "saveState", "(Landroid/os/Bundle;)V"), __args);
		}

	}

	/// <java-name>com/vungle/warren/BuildConfig</java-name>
	[global::Android.Runtime.Register ("com/vungle/warren/BuildConfig", DoNotGenerateAcw=true)]
	public sealed class BuildConfig : global::Java.Lang.Object {




		// The following are fields from: com.vungle.warren.BuildConfig

		/// <java-name>APPLICATION_ID</java-name>
		[global::Android.Runtime.Register ("APPLICATION_ID")]
		public const string ApplicationId = (string) "com.vungle.warren";

		/// <java-name>BUILD_TYPE</java-name>
		[global::Android.Runtime.Register ("BUILD_TYPE")]
		public const string BuildType = (string) "release";

		/// <java-name>DEBUG</java-name>
		[global::Android.Runtime.Register ("DEBUG")]
		public const bool Debug = (bool) false;

		/// <java-name>FLAVOR</java-name>
		[global::Android.Runtime.Register ("FLAVOR")]
		public const string Flavor = (string) "";

		/// <java-name>VERSION_CODE</java-name>
		[global::Android.Runtime.Register ("VERSION_CODE")]
		public const int VersionCode = (int) 60317;

		/// <java-name>VERSION_NAME</java-name>
		[global::Android.Runtime.Register ("VERSION_NAME")]
		public const string VersionName = (string) "6.3.17";

		/// <summary>
		/// The values above are C# constants, so they are built into calling code at compile time
		/// and reading them never touches JNI. This field caches the class reference used only by
		/// the constructor and the dispatch properties below.
		/// </summary>
		internal  new static IntPtr java_class_handle;
		internal  new static IntPtr class_ref {
			get {
				return JNIEnv.FindClass ("com/vungle/warren/BuildConfig", ref java_class_handle);
			}
		}

		/// <summary>
		/// Returns the cached BuildConfig class reference, the class a nonvirtual call would
		/// target.
		/// </summary>
		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		/// <summary>
		/// The dispatch checks compare this type with GetType().
		/// </summary>
		protected override global::System.Type ThresholdType {
			get { return typeof (BuildConfig); }
		}

		/// <summary>
		/// Internal, so only this assembly can wrap an existing Java BuildConfig reference.
		/// </summary>
		internal BuildConfig (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		/// <summary>
		/// Caches the method ID of the Java no-argument constructor after the first construction.
		/// </summary>
		static IntPtr id_ctor;
		[global::Android.Runtime.Register (".ctor", "()V", "")]
		public BuildConfig () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// Skips construction if a Java object is already attached.
			if (Handle != IntPtr.Zero)
				return;

			try {
				if (GetType () != typeof (BuildConfig)) {
					SetHandle (
							JNIEnv.StartCreateInstance (GetType (), "()V"),
							JniHandleOwnership.TransferLocalRef);
					JNIEnv.FinishCreateInstance (Handle, "()V");
					return;
				}
				// Looks up the constructor ID once.
				if (id_ctor == IntPtr.Zero)
					id_ctor = JNIEnv.GetMethodID (class_ref, "<init>", "()V");
				// The Java object is allocated and its local reference handed to this wrapper
				// before FinishCreateInstance runs the Java constructor.
				SetHandle (
						JNIEnv.StartCreateInstance (class_ref, id_ctor),
						JniHandleOwnership.TransferLocalRef);
				JNIEnv.FinishCreateInstance (Handle, class_ref, id_ctor);
			} finally {
			}
		}

	}

	/// <summary>
	/// Wraps the Java DirectDownloadAdapter. Its int and string members are C# constants copied
	/// into callers at compile time. The instance API is a two-argument constructor and two getters
	/// that hand back Java-side client objects.
	/// </summary>
	[global::Android.Runtime.Register ("com/vungle/warren/DirectDownloadAdapter", DoNotGenerateAcw=true)]
	public class DirectDownloadAdapter : global::Java.Lang.Object {


		/// <java-name>ADTYPE</java-name>
		[global::Android.Runtime.Register ("ADTYPE")]
		public const string Adtype = (string) "ADTYPE";

		/// <java-name>CHECK_INSTALL_REQUEST</java-name>
		[global::Android.Runtime.Register ("CHECK_INSTALL_REQUEST")]
		public const int CheckInstallRequest = (int) 1;

		/// <java-name>CHECK_INSTALL_RESPONSE</java-name>
		[global::Android.Runtime.Register ("CHECK_INSTALL_RESPONSE")]
		public const int CheckInstallResponse = (int) 6;

		/// <java-name>DETAIL_OPEN_REQUEST</java-name>
		[global::Android.Runtime.Register ("DETAIL_OPEN_REQUEST")]
		public const int DetailOpenRequest = (int) 61;

		/// <java-name>DETAIL_OPEN_RESPONSE</java-name>
		[global::Android.Runtime.Register ("DETAIL_OPEN_RESPONSE")]
		public const int DetailOpenResponse = (int) 66;

		/// <java-name>DIRECT_DOWNLOAD_DOWNLOADING_TEXT</java-name>
		[global::Android.Runtime.Register ("DIRECT_DOWNLOAD_DOWNLOADING_TEXT")]
		public const string DirectDownloadDownloadingText = (string) "DIRECT_DOWNLOAD_DOWNLOADING_TEXT";

		/// <java-name>DIRECT_DOWNLOAD_IAP_TEXT</java-name>
		[global::Android.Runtime.Register ("DIRECT_DOWNLOAD_IAP_TEXT")]
		public const string DirectDownloadIapText = (string) "DIRECT_DOWNLOAD_IAP_TEXT";

		/// <java-name>DIRECT_DOWNLOAD_INSTALLING_TEXT</java-name>
		[global::Android.Runtime.Register ("DIRECT_DOWNLOAD_INSTALLING_TEXT")]
		public const string DirectDownloadInstallingText = (string) "DIRECT_DOWNLOAD_INSTALLING_TEXT";

		/// <java-name>DIRECT_DOWNLOAD_INSTALL_TEXT</java-name>
		[global::Android.Runtime.Register ("DIRECT_DOWNLOAD_INSTALL_TEXT")]
		public const string DirectDownloadInstallText = (string) "DIRECT_DOWNLOAD_INSTALL_TEXT";

		/// <java-name>DIRECT_DOWNLOAD_OPEN_TEXT</java-name>
		[global::Android.Runtime.Register ("DIRECT_DOWNLOAD_OPEN_TEXT")]
		public const string DirectDownloadOpenText = (string) "DIRECT_DOWNLOAD_OPEN_TEXT";

		/// <java-name>DOWNLOAD_CANCEL_REQUEST</java-name>
		[global::Android.Runtime.Register ("DOWNLOAD_CANCEL_REQUEST")]
		public const int DownloadCancelRequest = (int) 21;

		/// <java-name>DOWNLOAD_CANCEL_RESPONSE</java-name>
		[global::Android.Runtime.Register ("DOWNLOAD_CANCEL_RESPONSE")]
		public const int DownloadCancelResponse = (int) 26;

		/// <java-name>DOWNLOAD_INSTALL_REQUEST</java-name>
		[global::Android.Runtime.Register ("DOWNLOAD_INSTALL_REQUEST")]
		public const int DownloadInstallRequest = (int) 11;

		/// <java-name>DOWNLOAD_INSTALL_RESPONSE</java-name>
		[global::Android.Runtime.Register ("DOWNLOAD_INSTALL_RESPONSE")]
		public const int DownloadInstallResponse = (int) 19;

		/// <java-name>DOWNLOAD_START_RESPONSE</java-name>
		[global::Android.Runtime.Register ("DOWNLOAD_START_RESPONSE")]
		public const int DownloadStartResponse = (int) 16;

		/// <java-name>INSTALL_START_RESPONSE</java-name>
		[global::Android.Runtime.Register ("INSTALL_START_RESPONSE")]
		public const int InstallStartResponse = (int) 18;

		/// <java-name>IN_APP_PURCHASE</java-name>
		[global::Android.Runtime.Register ("IN_APP_PURCHASE")]
		public const string InAppPurchase = (string) "IN_APP_PURCHASE";

		/// <java-name>PACKAGE_NAME</java-name>
		[global::Android.Runtime.Register ("PACKAGE_NAME")]
		public const string PackageName = (string) "PACKAGE_NAME";

		/// <java-name>PACKAGE_OPEN_REQUEST</java-name>
		[global::Android.Runtime.Register ("PACKAGE_OPEN_REQUEST")]
		public const int PackageOpenRequest = (int) 51;

		/// <java-name>PACKAGE_OPEN_RESPONSE</java-name>
		[global::Android.Runtime.Register ("PACKAGE_OPEN_RESPONSE")]
		public const int PackageOpenResponse = (int) 56;

		/// <java-name>PROGRESS</java-name>
		[global::Android.Runtime.Register ("PROGRESS")]
		public const string Progress = (string) "PROGRESS";

		/// <java-name>PROGRESS_RESPONSE</java-name>
		[global::Android.Runtime.Register ("PROGRESS_RESPONSE")]
		public const int ProgressResponse = (int) 17;

		/// <java-name>RESULT</java-name>
		[global::Android.Runtime.Register ("RESULT")]
		public const string Result = (string) "RESULT";

		/// <java-name>VALIDATION_REQUEST</java-name>
		[global::Android.Runtime.Register ("VALIDATION_REQUEST")]
		public const int ValidationRequest = (int) 31;

		/// <java-name>VALIDATION_RESPONSE</java-name>
		[global::Android.Runtime.Register ("VALIDATION_RESPONSE")]
		public const int ValidationResponse = (int) 36;

		/// <java-name>VIDEO_80_OVER_DISPLAYING_NOTI</java-name>
		[global::Android.Runtime.Register ("VIDEO_80_OVER_DISPLAYING_NOTI")]
		public const int Video80OverDisplayingNoti = (int) 72;

		/// <java-name>VIDEO_START_DISPLAYING_NOTI</java-name>
		[global::Android.Runtime.Register ("VIDEO_START_DISPLAYING_NOTI")]
		public const int VideoStartDisplayingNoti = (int) 71;


		/// <summary>
		/// Caches the DirectDownloadAdapter class reference once FindClass has resolved it.
		/// </summary>
		internal  new static IntPtr java_class_handle;
		internal  new static IntPtr class_ref {
			get {
				return JNIEnv.FindClass ("com/vungle/warren/DirectDownloadAdapter", ref java_class_handle);
			}
		}

		/// <summary>
		/// This is the class a managed subclass falls back to for nonvirtual calls to the getters.
		/// </summary>
		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		/// <summary>
		/// The getters compare this with GetType() to choose between virtual and nonvirtual
		/// dispatch.
		/// </summary>
		protected override global::System.Type ThresholdType {
			get { return typeof (DirectDownloadAdapter); }
		}

		/// <summary>
		/// Used when wrapping a Java DirectDownloadAdapter that already exists rather than creating
		/// one.
		/// </summary>
		protected DirectDownloadAdapter (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		/// <summary>
		/// Caches the method ID of the Java constructor that takes a PublisherDirectDownload and a
		/// String.
		/// </summary>
		static IntPtr id_ctor_Lcom_vungle_warren_PublisherDirectDownload_Ljava_lang_String_;
		[global::Android.Runtime.Register (".ctor", "(Lcom/vungle/warren/PublisherDirectDownload;Ljava/lang/String;)V", "")]
		public unsafe DirectDownloadAdapter (global::Com.Vungle.Warren.IPublisherDirectDownload pubsDownloadClient, string marketId) : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// Leaves an existing Java peer alone instead of constructing a second object.
			if (Handle != IntPtr.Zero)
				return;

			// marketId becomes a Java string before the try block, so the finally block can always
			// release it.
			IntPtr native_marketId = JNIEnv.NewString (marketId);
			try {
				// The arguments are built before the subclass check, so both construction paths
				// pass the same client handle and string.
				JValue* __args = stackalloc JValue [2];
				__args [0] = new JValue (pubsDownloadClient);
				__args [1] = new JValue (native_marketId);
				// For a managed subclass, the Java constructor with this signature is found on the
				// class registered for the subclass and is called with the same two arguments.
				if (GetType () != typeof (DirectDownloadAdapter)) {
					SetHandle (
							JNIEnv.StartCreateInstance (GetType (), "(Lcom/vungle/warren/PublisherDirectDownload;Ljava/lang/String;)V", __args),
							JniHandleOwnership.TransferLocalRef);
					JNIEnv.FinishCreateInstance (Handle, "(Lcom/vungle/warren/PublisherDirectDownload;Ljava/lang/String;)V", __args);
					return;
				}

				// The constructor ID is needed only on the exact-type path, and it is fetched
				// there once.
				if (id_ctor_Lcom_vungle_warren_PublisherDirectDownload_Ljava_lang_String_ == IntPtr.Zero)
					id_ctor_Lcom_vungle_warren_PublisherDirectDownload_Ljava_lang_String_ = JNIEnv.GetMethodID (class_ref, "<init>", "(Lcom/vungle/warren/PublisherDirectDownload;Ljava/lang/String;)V");
				// Allocates the Java object and gives its local reference to this wrapper.
				// FinishCreateInstance then runs the two-argument constructor on it.
				SetHandle (
						JNIEnv.StartCreateInstance (class_ref, id_ctor_Lcom_vungle_warren_PublisherDirectDownload_Ljava_lang_String_, __args),
						JniHandleOwnership.TransferLocalRef);
				JNIEnv.FinishCreateInstance (Handle, class_ref, id_ctor_Lcom_vungle_warren_PublisherDirectDownload_Ljava_lang_String_, __args);
			} finally {
				// The Java constructor has used the string by this point, so the local reference
				// is released, even when construction throws.
				JNIEnv.DeleteLocalRef (native_marketId);
			}
		}

		/// <summary>
		/// Cached connector delegate for getPubsDownloadClient, created on first request and then
		/// kept referenced.
		/// </summary>
		static Delegate cb_getPubsDownloadClient;
#pragma warning disable 0169
		/// <summary>
		/// The Register attribute on the PubsDownloadClient getter names this method, so Java can
		/// reach a subclass override of the property.
		/// </summary>
		static Delegate GetGetPubsDownloadClientHandler ()
		{
			if (cb_getPubsDownloadClient == null)
				cb_getPubsDownloadClient = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetPubsDownloadClient);
			return cb_getPubsDownloadClient;
		}

		/// <summary>
		/// Java calls this for getPubsDownloadClient on an object with a managed peer. It reads the
		/// possibly overridden property and returns a new local reference to the value.
		/// </summary>
		static IntPtr n_GetPubsDownloadClient (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Vungle.Warren.DirectDownloadAdapter __this = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.DirectDownloadAdapter> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.ToLocalJniHandle (__this.PubsDownloadClient);
		}
#pragma warning restore 0169

		/// <summary>
		/// Method ID for getPubsDownloadClient, resolved on the first read of the property.
		/// </summary>
		static IntPtr id_getPubsDownloadClient;
		/// <summary>
		/// A read-only property backed by the Java getter. Each read calls Java and wraps the
		/// returned IPublisherDirectDownload object.
		/// </summary>
		public virtual unsafe global::Com.Vungle.Warren.IPublisherDirectDownload PubsDownloadClient {
			[global::Android.Runtime.Register ("getPubsDownloadClient", "()Lcom/vungle/warren/PublisherDirectDownload;", "GetGetPubsDownloadClientHandler")]
			get {
				if (id_getPubsDownloadClient == IntPtr.Zero)
					id_getPubsDownloadClient = JNIEnv.GetMethodID (class_ref, "getPubsDownloadClient", "()Lcom/vungle/warren/PublisherDirectDownload;");
				// The exact type calls the getter virtually; a subclass calls the Java
				// implementation nonvirtually, so an override that reads base.PubsDownloadClient
				// does not loop back into itself.
				if (GetType () == ThresholdType)
					return global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.IPublisherDirectDownload> (JNIEnv.CallObjectMethod  (Handle, id_getPubsDownloadClient), JniHandleOwnership.TransferLocalRef);
				else
					return global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.IPublisherDirectDownload> (JNIEnv.CallNonvirtualObjectMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getPubsDownloadClient", "()Lcom/vungle/warren/PublisherDirectDownload;")), JniHandleOwnership.TransferLocalRef);
			}
		}

		/// <summary>
		/// Cached connector delegate for getSdkDownloadClient.
		/// </summary>
		static Delegate cb_getSdkDownloadClient;
#pragma warning disable 0169
		/// <summary>
		/// The Register attribute on the SdkDownloadClient getter names this method as the
		/// connector for overrides.
		/// </summary>
		static Delegate GetGetSdkDownloadClientHandler ()
		{
			if (cb_getSdkDownloadClient == null)
				cb_getSdkDownloadClient = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetSdkDownloadClient);
			return cb_getSdkDownloadClient;
		}

		/// <summary>
		/// Java's entry point for getSdkDownloadClient. It returns the managed property value,
		/// possibly from an override, as a new local reference.
		/// </summary>
		static IntPtr n_GetSdkDownloadClient (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Vungle.Warren.DirectDownloadAdapter __this = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.DirectDownloadAdapter> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.ToLocalJniHandle (__this.SdkDownloadClient);
		}
#pragma warning restore 0169

		/// <summary>
		/// Method ID for getSdkDownloadClient, looked up once.
		/// </summary>
		static IntPtr id_getSdkDownloadClient;
		/// <summary>
		/// Works like PubsDownloadClient, but the result is wrapped as the concrete
		/// SDKDownloadClient class rather than an interface.
		/// </summary>
		public virtual unsafe global::Com.Vungle.Warren.SDKDownloadClient SdkDownloadClient {
			[global::Android.Runtime.Register ("getSdkDownloadClient", "()Lcom/vungle/warren/SDKDownloadClient;", "GetGetSdkDownloadClientHandler")]
			get {
				if (id_getSdkDownloadClient == IntPtr.Zero)
					id_getSdkDownloadClient = JNIEnv.GetMethodID (class_ref, "getSdkDownloadClient", "()Lcom/vungle/warren/SDKDownloadClient;");
				// Same choice between virtual and nonvirtual dispatch as the other getter, so base
				// access from an override reaches the Java implementation.
				if (GetType () == ThresholdType)
					return global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.SDKDownloadClient> (JNIEnv.CallObjectMethod  (Handle, id_getSdkDownloadClient), JniHandleOwnership.TransferLocalRef);
				else
					return global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.SDKDownloadClient> (JNIEnv.CallNonvirtualObjectMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getSdkDownloadClient", "()Lcom/vungle/warren/SDKDownloadClient;")), JniHandleOwnership.TransferLocalRef);
			}
		}

		/// <java-name>com/vungle/warren/DirectDownloadAdapter$CONTRACT_TYPE</java-name>
		[global::Android.Runtime.Register ("com/vungle/warren/DirectDownloadAdapter$CONTRACT_TYPE", DoNotGenerateAcw=true)]
		public sealed class CONTRACT_TYPE : global::Java.Lang.Enum {


			/// <summary>
			/// The enum constants exist only as Java static fields, so each property reads its
			/// field through JNI. This caches the field ID for CPCV.
			/// </summary>
			static IntPtr CPCV_jfieldId;

			/// <java-name>CPCV</java-name>
			[global::Android.Runtime.Register ("CPCV")]
			public static global::Com.Vungle.Warren.DirectDownloadAdapter.CONTRACT_TYPE Cpcv {
				get {
					// The static field ID is resolved on the first read only.
					if (CPCV_jfieldId == IntPtr.Zero)
						CPCV_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "CPCV", "Lcom/vungle/warren/DirectDownloadAdapter$CONTRACT_TYPE;");
					// The field is read on every access, which returns a new local reference that
					// the next line gives to the wrapper through TransferLocalRef.
					IntPtr __ret = JNIEnv.GetStaticObjectField (class_ref, CPCV_jfieldId);
					return global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.DirectDownloadAdapter.CONTRACT_TYPE> (__ret, JniHandleOwnership.TransferLocalRef);
				}
			}

			/// <summary>
			/// Field ID cache for CPI, following the same pattern as CPCV.
			/// </summary>
			static IntPtr CPI_jfieldId;

			/// <java-name>CPI</java-name>
			[global::Android.Runtime.Register ("CPI")]
			public static global::Com.Vungle.Warren.DirectDownloadAdapter.CONTRACT_TYPE Cpi {
				get {
					// Looks up the CPI field ID once.
					if (CPI_jfieldId == IntPtr.Zero)
						CPI_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "CPI", "Lcom/vungle/warren/DirectDownloadAdapter$CONTRACT_TYPE;");
					IntPtr __ret = JNIEnv.GetStaticObjectField (class_ref, CPI_jfieldId);
					return global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.DirectDownloadAdapter.CONTRACT_TYPE> (__ret, JniHandleOwnership.TransferLocalRef);
				}
			}

			/// <summary>
			/// Field ID cache for CPM.
			/// </summary>
			static IntPtr CPM_jfieldId;

			/// <java-name>CPM</java-name>
			[global::Android.Runtime.Register ("CPM")]
			public static global::Com.Vungle.Warren.DirectDownloadAdapter.CONTRACT_TYPE Cpm {
				get {
					// Looks up the CPM field ID once.
					if (CPM_jfieldId == IntPtr.Zero)
						CPM_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "CPM", "Lcom/vungle/warren/DirectDownloadAdapter$CONTRACT_TYPE;");
					IntPtr __ret = JNIEnv.GetStaticObjectField (class_ref, CPM_jfieldId);
					return global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.DirectDownloadAdapter.CONTRACT_TYPE> (__ret, JniHandleOwnership.TransferLocalRef);
				}
			}

			/// <summary>
			/// The nested enum has its own class reference, found by the binary name with a $
			/// separator.
			/// </summary>
			internal  new static IntPtr java_class_handle;
			internal  new static IntPtr class_ref {
				get {
					return JNIEnv.FindClass ("com/vungle/warren/DirectDownloadAdapter$CONTRACT_TYPE", ref java_class_handle);
				}
			}

			/// <summary>
			/// This is the nested enum's class, used for any nonvirtual dispatch.
			/// </summary>
			protected override IntPtr ThresholdClass {
				get { return class_ref; }
			}

			/// <summary>
			/// Compared with GetType() in the same way as in the outer wrappers.
			/// </summary>
			protected override global::System.Type ThresholdType {
				get { return typeof (CONTRACT_TYPE); }
			}

			/// <summary>
			/// The only constructor shown is internal and wraps an existing reference, so managed
			/// code obtains values through the static properties, ValueOf or Values.
			/// </summary>
			internal CONTRACT_TYPE (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

			/// <summary>
			/// Caches the static method ID for valueOf.
			/// </summary>
			static IntPtr id_valueOf_Ljava_lang_String_;

			// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren']/class[@name='DirectDownloadAdapter.CONTRACT_TYPE']/method[@name='valueOf' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
			[global::Android.Runtime.Register ("valueOf", "(Ljava/lang/String;)Lcom/vungle/warren/DirectDownloadAdapter$CONTRACT_TYPE;", "")]
			public static unsafe global::Com.Vungle.Warren.DirectDownloadAdapter.CONTRACT_TYPE ValueOf (string name)
			{
				// Static methods need GetStaticMethodID, and the lookup is done only on the first
				// call.
				if (id_valueOf_Ljava_lang_String_ == IntPtr.Zero)
					id_valueOf_Ljava_lang_String_ = JNIEnv.GetStaticMethodID (class_ref, "valueOf", "(Ljava/lang/String;)Lcom/vungle/warren/DirectDownloadAdapter$CONTRACT_TYPE;");
				// The name is passed as a Java string and is released in the finally block even if
				// valueOf throws.
				IntPtr native_name = JNIEnv.NewString (name);
				try {
					JValue* __args = stackalloc JValue [1];
					__args [0] = new JValue (native_name);
					// Calls Java's static valueOf. For example, ValueOf("CPI") wraps the same Java
					// constant that the Cpi property reads. A name that matches no constant makes
					// Java's valueOf throw, and the string is still freed.
					global::Com.Vungle.Warren.DirectDownloadAdapter.CONTRACT_TYPE __ret = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.DirectDownloadAdapter.CONTRACT_TYPE> (JNIEnv.CallStaticObjectMethod  (class_ref, id_valueOf_Ljava_lang_String_, __args), JniHandleOwnership.TransferLocalRef);
					return __ret;
				} finally {
					JNIEnv.DeleteLocalRef (native_name);
				}
			}

			/// <summary>
			/// Caches the static method ID for values.
			/// </summary>
			static IntPtr id_values;

			// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren']/class[@name='DirectDownloadAdapter.CONTRACT_TYPE']/method[@name='values' and count(parameter)=0]"
			[global::Android.Runtime.Register ("values", "()[Lcom/vungle/warren/DirectDownloadAdapter$CONTRACT_TYPE;", "")]
			public static unsafe global::Com.Vungle.Warren.DirectDownloadAdapter.CONTRACT_TYPE[] Values ()
			{
				if (id_values == IntPtr.Zero)
					id_values = JNIEnv.GetStaticMethodID (class_ref, "values", "()[Lcom/vungle/warren/DirectDownloadAdapter$CONTRACT_TYPE;");
				// values returns a Java array. GetArray takes over that local reference and builds
				// a managed array of CONTRACT_TYPE wrappers, one per Java element in the same
				// order.
				return (global::Com.Vungle.Warren.DirectDownloadAdapter.CONTRACT_TYPE[]) JNIEnv.GetArray (JNIEnv.CallStaticObjectMethod  (class_ref, id_values), JniHandleOwnership.TransferLocalRef, typeof (global::Com.Vungle.Warren.DirectDownloadAdapter.CONTRACT_TYPE));
			}

		}

	}
}
#pragma warning restore 0169
