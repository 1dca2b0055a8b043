/*
 * Exposes the static Java API of com/vungle/warren/Vungle and its nested Consent enum to C#
 * through JNI. Every member follows the same path. It looks up and caches a JNI method or field ID
 * on first use, then packs the managed arguments into JValue slots. It makes the static call on
 * the shared class reference, then wraps or converts the result and deletes any Java strings or
 * collections it created for the call. Callbacks, context and config objects are passed by their
 * existing Java handles. Apart from the cached class reference and member IDs held in static
 * fields, the wrapper keeps no state of its own.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Android.Runtime;

namespace Com.Vungle.Warren
{
	/// <java-name>com/vungle/warren/Vungle</java-name>
	[global::Android.Runtime.Register ("com/vungle/warren/Vungle", DoNotGenerateAcw=true)]
	public partial class Vungle : global::Java.Lang.Object
	{
		/// <summary>
		/// Holds the class reference that FindClass fills in through ref on first use and returns
		/// on later calls; new hides the base class field of the same name, so this type keeps its
		/// own handle.
		/// </summary>
		internal static new IntPtr java_class_handle;
		/// <summary>
		/// Every static call and field read of the outer class goes through this reference, so the
		/// Java class is resolved once and then shared by all members.
		/// </summary>
		internal static new IntPtr class_ref {
			get {
				return JNIEnv.FindClass ("com/vungle/warren/Vungle", ref java_class_handle);
			}
		}

		/// <summary>
		/// ThresholdClass and ThresholdType report the Java class and managed type this wrapper
		/// binds, which the Java.Lang.Object base uses to tell this exact type apart from managed
		/// subclasses.
		/// </summary>
		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		protected override global::System.Type ThresholdType {
			get { return typeof (Vungle); }
		}

		/// <summary>
		/// Wraps an existing Java reference instead of creating a Java object; transfer says
		/// whether the wrapper takes over the handle or leaves it with the caller, so a wrong value
		/// can leak the reference or release it twice.
		/// </summary>
		protected Vungle (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren']/class[@name='Vungle']/method[@name='getConsentMessageVersion' and count(parameter)=0]"
		public static string? ConsentMessageVersion {
			// The Register attribute on the getter ties the property to the Java method name and
			// its JNI signature, here no arguments and a String result.
			[Register ("getConsentMessageVersion", "()Ljava/lang/String;", "GetGetConsentMessageVersionHandler")]
			get {
				// A zero ID means the lookup has not happened yet; after the first read the cached
				// ID is reused, so the name and signature must match the Java method exactly or
				// the lookup fails on first use.
				if (id_getConsentMessageVersion == IntPtr.Zero)
					id_getConsentMessageVersion = JNIEnv.GetStaticMethodID (class_ref, "getConsentMessageVersion", "()Ljava/lang/String;");
				// The call returns a local reference; TransferLocalRef lets GetString take it
				// over, turning it into a managed string and releasing the reference, and the
				// string? type allows a null result.
				return JNIEnv.GetString (JNIEnv.CallStaticObjectMethod  (class_ref, id_getConsentMessageVersion), JniHandleOwnership.TransferLocalRef);
			}
		}
		/// <summary>
		/// Cached method ID shared by every caller of the getter; it stays zero until the first
		/// read.
		/// </summary>
		static IntPtr id_getConsentMessageVersion;

		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren']/class[@name='Vungle']/method[@name='getConsentStatus' and count(parameter)=0]"
		public static global::Com.Vungle.Warren.Vungle.Consent? ConsentStatus {
			[Register ("getConsentStatus", "()Lcom/vungle/warren/Vungle$Consent;", "GetGetConsentStatusHandler")]
			get {
				if (id_getConsentStatus == IntPtr.Zero)
					id_getConsentStatus = JNIEnv.GetStaticMethodID (class_ref, "getConsentStatus", "()Lcom/vungle/warren/Vungle$Consent;");
				// GetObject wraps the returned enum constant as a Consent and takes over the local
				// reference; the nullable type leaves room for a null result from Java.
				return global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Vungle.Consent> (JNIEnv.CallStaticObjectMethod  (class_ref, id_getConsentStatus), JniHandleOwnership.TransferLocalRef);
			}
		}
		static IntPtr id_getConsentStatus;

		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren']/class[@name='Vungle']/method[@name='isInitialized' and count(parameter)=0]"
		public static bool IsInitialized {
			[Register ("isInitialized", "()Z", "GetIsInitializedHandler")]
			get {
				if (id_isInitialized == IntPtr.Zero)
					id_isInitialized = JNIEnv.GetStaticMethodID (class_ref, "isInitialized", "()Z");
				// A boolean comes back as a primitive, so there is no Java reference to hand over
				// or delete, unlike the string and object getters above.
				return JNIEnv.CallStaticBooleanMethod (class_ref, id_isInitialized);
			}
		}
		static IntPtr id_isInitialized;

		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren']/class[@name='Vungle']/method[@name='getValidPlacements' and count(parameter)=0]"
		public static global::System.Collections.Generic.ICollection<string>? ValidPlacements {
			[Register ("getValidPlacements", "()Ljava/util/Collection;", "GetGetValidPlacementsHandler")]
			get {
				if (id_getValidPlacements == IntPtr.Zero)
					id_getValidPlacements = JNIEnv.GetStaticMethodID (class_ref, "getValidPlacements", "()Ljava/util/Collection;");
				// FromJniHandle presents the returned java.util.Collection as an
				// ICollection<string> and takes over the local reference through TransferLocalRef.
				return JavaCollection<string>.FromJniHandle (JNIEnv.CallStaticObjectMethod  (class_ref, id_getValidPlacements), JniHandleOwnership.TransferLocalRef);
			}
		}
		static IntPtr id_getValidPlacements;

		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren']/class[@name='Vungle']/method[@name='canPlayAd' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		[Register ("canPlayAd", "(Ljava/lang/String;)Z", "")]
		public static unsafe bool CanPlayAd (string? id)
		{
			// Methods repeat the getters' lazy lookup; the signature (Ljava/lang/String;)Z means
			// one String argument and a boolean result.
			if (id_canPlayAd_Ljava_lang_String_ == IntPtr.Zero)
				id_canPlayAd_Ljava_lang_String_ = JNIEnv.GetStaticMethodID (class_ref, "canPlayAd", "(Ljava/lang/String;)Z");
			// NewString makes a Java string holding id and returns a local reference that this
			// method owns until the finally block deletes it.
			IntPtr native_id = JNIEnv.NewString (id);
			try {
				// stackalloc puts the argument array on the stack, which is why the method is
				// unsafe; slot order must follow the parameter order in the JNI signature, here a
				// single slot.
				JValue* __args = stackalloc JValue [1];
				__args [0] = new JValue (native_id);
				bool __ret = JNIEnv.CallStaticBooleanMethod  (class_ref, id_canPlayAd_Ljava_lang_String_, __args);
				return __ret;
			} finally {
				// Deleting the local reference in finally frees it whether the call returns or
				// throws; JNI local reference slots are limited, so letting them pile up on a
				// long-running thread can exhaust the table.
				JNIEnv.DeleteLocalRef (native_id);
			}
		}
		static IntPtr id_canPlayAd_Ljava_lang_String_;

		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren']/class[@name='Vungle']/method[@name='closeFlexViewAd' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		[Register ("closeFlexViewAd", "(Ljava/lang/String;)Z", "")]
		public static unsafe bool CloseFlexViewAd (string? placementReferenceId)
		{
			// Same lookup, call and release sequence as CanPlayAd, against the Java method
			// closeFlexViewAd with one String argument and a boolean result.
			if (id_closeFlexViewAd_Ljava_lang_String_ == IntPtr.Zero)
				id_closeFlexViewAd_Ljava_lang_String_ = JNIEnv.GetStaticMethodID (class_ref, "closeFlexViewAd", "(Ljava/lang/String;)Z");
			IntPtr native_placementReferenceId = JNIEnv.NewString (placementReferenceId);
			try {
				JValue* __args = stackalloc JValue [1];
				__args [0] = new JValue (native_placementReferenceId);
				bool __ret = JNIEnv.CallStaticBooleanMethod  (class_ref, id_closeFlexViewAd_Ljava_lang_String_, __args);
				return __ret;
			} finally {
				JNIEnv.DeleteLocalRef (native_placementReferenceId);
			}
		}
		static IntPtr id_closeFlexViewAd_Ljava_lang_String_;

		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren']/class[@name='Vungle']/method[@name='getNativeAd' and count(parameter)=2 and parameter[1][@type='java.lang.String'] and parameter[2][@type='com.vungle.warren.PlayAdCallback']]"
		[Register ("getNativeAd", "(Ljava/lang/String;Lcom/vungle/warren/PlayAdCallback;)Lcom/vungle/warren/VungleNativeAd;", "")]
		public static unsafe global::Com.Vungle.Warren.IVungleNativeAd? GetNativeAd (string? placementId, global::Com.Vungle.Warren.IPlayAdCallback? playAdCallback)
		{
			// Lookup for the two-argument getNativeAd; its signature returns an object rather than
			// a primitive, so CallStaticObjectMethod is used below.
			if (id_getNativeAd_Ljava_lang_String_Lcom_vungle_warren_PlayAdCallback_ == IntPtr.Zero)
				id_getNativeAd_Ljava_lang_String_Lcom_vungle_warren_PlayAdCallback_ = JNIEnv.GetStaticMethodID (class_ref, "getNativeAd", "(Ljava/lang/String;Lcom/vungle/warren/PlayAdCallback;)Lcom/vungle/warren/VungleNativeAd;");
			IntPtr native_placementId = JNIEnv.NewString (placementId);
			try {
				JValue* __args = stackalloc JValue [2];
				__args [0] = new JValue (native_placementId);
				// Java objects such as the callback go into a slot by their existing handle, so no
				// new local reference is created and only the placement string needs deleting
				// afterwards.
				__args [1] = new JValue (playAdCallback);
				// GetObject wraps the result as IVungleNativeAd and takes over the returned local
				// reference, so this method does not delete it.
				global::Com.Vungle.Warren.IVungleNativeAd? __ret = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.IVungleNativeAd> (JNIEnv.CallStaticObjectMethod  (class_ref, id_getNativeAd_Ljava_lang_String_Lcom_vungle_warren_PlayAdCallback_, __args), JniHandleOwnership.TransferLocalRef);
				return __ret;
			} finally {
				JNIEnv.DeleteLocalRef (native_placementId);
			}
		}
		static IntPtr id_getNativeAd_Ljava_lang_String_Lcom_vungle_warren_PlayAdCallback_;

		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren']/class[@name='Vungle']/method[@name='getNativeAd' and count(parameter)=3 and parameter[1][@type='java.lang.String'] and parameter[2][@type='com.vungle.warren.PlayAdCallback'] and parameter[3][@type='com.vungle.warren.PublisherDirectDownload']]"
		[Register ("getNativeAd", "(Ljava/lang/String;Lcom/vungle/warren/PlayAdCallback;Lcom/vungle/warren/PublisherDirectDownload;)Lcom/vungle/warren/VungleNativeAd;", "")]
		public static unsafe global::Com.Vungle.Warren.IVungleNativeAd? GetNativeAd (string? placementId, global::Com.Vungle.Warren.IPlayAdCallback? playAdCallback, global::Com.Vungle.Warren.IPublisherDirectDownload? pubsDownloadClient)
		{
			// Overload whose JNI signature adds a PublisherDirectDownload argument; it keeps a
			// separate cached ID because the two signatures resolve to different method IDs.
			if (id_getNativeAd_Ljava_lang_String_Lcom_vungle_warren_PlayAdCallback_Lcom_vungle_warren_PublisherDirectDownload_ == IntPtr.Zero)
				id_getNativeAd_Ljava_lang_String_Lcom_vungle_warren_PlayAdCallback_Lcom_vungle_warren_PublisherDirectDownload_ = JNIEnv.GetStaticMethodID (class_ref, "getNativeAd", "(Ljava/lang/String;Lcom/vungle/warren/PlayAdCallback;Lcom/vungle/warren/PublisherDirectDownload;)Lcom/vungle/warren/VungleNativeAd;");
			IntPtr native_placementId = JNIEnv.NewString (placementId);
			try {
				JValue* __args = stackalloc JValue [3];
				__args [0] = new JValue (native_placementId);
				__args [1] = new JValue (playAdCallback);
				// The third slot passes pubsDownloadClient by its handle, matching the third type
				// in the signature.
				__args [2] = new JValue (pubsDownloadClient);
				global::Com.Vungle.Warren.IVungleNativeAd? __ret = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.IVungleNativeAd> (JNIEnv.CallStaticObjectMethod  (class_ref, id_getNativeAd_Ljava_lang_String_Lcom_vungle_warren_PlayAdCallback_Lcom_vungle_warren_PublisherDirectDownload_, __args), JniHandleOwnership.TransferLocalRef);
				return __ret;
			} finally {
				JNIEnv.DeleteLocalRef (native_placementId);
			}
		}
		static IntPtr id_getNativeAd_Ljava_lang_String_Lcom_vungle_warren_PlayAdCallback_Lcom_vungle_warren_PublisherDirectDownload_;

		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren']/class[@name='Vungle']/method[@name='init' and count(parameter)=3 and parameter[1][@type='java.lang.String'] and parameter[2][@type='android.content.Context'] and parameter[3][@type='com.vungle.warren.InitCallback']]"
		[Register ("init", "(Ljava/lang/String;Landroid/content/Context;Lcom/vungle/warren/InitCallback;)V", "")]
		public static unsafe void Init (string? appId, global::Android.Content.Context? context, global::Com.Vungle.Warren.IInitCallback? callback)
		{
			// The Java init method returns void, so CallStaticVoidMethod is used and nothing is
			// converted back.
			if (id_init_Ljava_lang_String_Landroid_content_Context_Lcom_vungle_warren_InitCallback_ == IntPtr.Zero)
				id_init_Ljava_lang_String_Landroid_content_Context_Lcom_vungle_warren_InitCallback_ = JNIEnv.GetStaticMethodID (class_ref, "init", "(Ljava/lang/String;Landroid/content/Context;Lcom/vungle/warren/InitCallback;)V");
			// Only appId needs a temporary Java string; context and callback are already Java
			// objects and go in by handle.
			IntPtr native_appId = JNIEnv.NewString (appId);
			try {
				JValue* __args = stackalloc JValue [3];
				__args [0] = new JValue (native_appId);
				__args [1] = new JValue (context);
				__args [2] = new JValue (callback);
				JNIEnv.CallStaticVoidMethod  (class_ref, id_init_Ljava_lang_String_Landroid_content_Context_Lcom_vungle_warren_InitCallback_, __args);
			} finally {
				JNIEnv.DeleteLocalRef (native_appId);
			}
		}
		static IntPtr id_init_Ljava_lang_String_Landroid_content_Context_Lcom_vungle_warren_InitCallback_;

		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren']/class[@name='Vungle']/method[@name='init' and count(parameter)=4 and parameter[1][@type='java.lang.String'] and parameter[2][@type='android.content.Context'] and parameter[3][@type='com.vungle.warren.InitCallback'] and parameter[4][@type='com.vungle.warren.PublisherDirectDownload']]"
		[Register ("init", "(Ljava/lang/String;Landroid/content/Context;Lcom/vungle/warren/InitCallback;Lcom/vungle/warren/PublisherDirectDownload;)V", "")]
		public static unsafe void Init (string? appId, global::Android.Content.Context? context, global::Com.Vungle.Warren.IInitCallback? callback, global::Com.Vungle.Warren.IPublisherDirectDownload? publisherDirectDownload)
		{
			// Same as the three-argument Init with a PublisherDirectDownload appended as the
			// fourth slot; its cached ID is kept apart from the other init overloads because each
			// signature has its own method ID.
			if (id_init_Ljava_lang_String_Landroid_content_Context_Lcom_vungle_warren_InitCallback_Lcom_vungle_warren_PublisherDirectDownload_ == IntPtr.Zero)
				id_init_Ljava_lang_String_Landroid_content_Context_Lcom_vungle_warren_InitCallback_Lcom_vungle_warren_PublisherDirectDownload_ = JNIEnv.GetStaticMethodID (class_ref, "init", "(Ljava/lang/String;Landroid/content/Context;Lcom/vungle/warren/InitCallback;Lcom/vungle/warren/PublisherDirectDownload;)V");
			IntPtr native_appId = JNIEnv.NewString (appId);
			try {
				JValue* __args = stackalloc JValue [4];
				__args [0] = new JValue (native_appId);
				__args [1] = new JValue (context);
				__args [2] = new JValue (callback);
				__args [3] = new JValue (publisherDirectDownload);
				JNIEnv.CallStaticVoidMethod  (class_ref, id_init_Ljava_lang_String_Landroid_content_Context_Lcom_vungle_warren_InitCallback_Lcom_vungle_warren_PublisherDirectDownload_, __args);
			} finally {
				JNIEnv.DeleteLocalRef (native_appId);
			}
		}
		static IntPtr id_init_Ljava_lang_String_Landroid_content_Context_Lcom_vungle_warren_InitCallback_Lcom_vungle_warren_PublisherDirectDownload_;

		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren']/class[@name='Vungle']/method[@name='init' and count(parameter)=4 and parameter[1][@type='java.util.Collection&lt;java.lang.String&gt;'] and parameter[2][@type='java.lang.String'] and parameter[3][@type='android.content.Context'] and parameter[4][@type='com.vungle.warren.InitCallback']]"
		[Obsolete ("deprecated")]
		[Register ("init", "(Ljava/util/Collection;Ljava/lang/String;Landroid/content/Context;Lcom/vungle/warren/InitCallback;)V", "")]
		public static unsafe void Init (global::System.Collections.Generic.ICollection<string>? placements, string? appId, global::Android.Content.Context? context, global::Com.Vungle.Warren.IInitCallback? callback)
		{
			// Slot order must follow this signature: the Collection comes first and the app ID
			// second, unlike the other Init overloads, which start with the app ID.
			if (id_init_Ljava_util_Collection_Ljava_lang_String_Landroid_content_Context_Lcom_vungle_warren_InitCallback_ == IntPtr.Zero)
				id_init_Ljava_util_Collection_Ljava_lang_String_Landroid_content_Context_Lcom_vungle_warren_InitCallback_ = JNIEnv.GetStaticMethodID (class_ref, "init", "(Ljava/util/Collection;Ljava/lang/String;Landroid/content/Context;Lcom/vungle/warren/InitCallback;)V");
			// ToLocalJniHandle returns a local reference to a Java collection for placements,
			// which this method owns until the finally block; for example, a list of two placement
			// IDs is passed as one collection handle in slot 0.
			IntPtr native_placements = JavaCollection<string>.ToLocalJniHandle (placements);
			IntPtr native_appId = JNIEnv.NewString (appId);
			try {
				JValue* __args = stackalloc JValue [4];
				__args [0] = new JValue (native_placements);
				__args [1] = new JValue (native_appId);
				__args [2] = new JValue (context);
				__args [3] = new JValue (callback);
				JNIEnv.CallStaticVoidMethod  (class_ref, id_init_Ljava_util_Collection_Ljava_lang_String_Landroid_content_Context_Lcom_vungle_warren_InitCallback_, __args);
			} finally {
				// Both local references made before the try block are released here, one for the
				// collection and one for the app ID string.
				JNIEnv.DeleteLocalRef (native_placements);
				JNIEnv.DeleteLocalRef (native_appId);
			}
		}
		static IntPtr id_init_Ljava_util_Collection_Ljava_lang_String_Landroid_content_Context_Lcom_vungle_warren_InitCallback_;

		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren']/class[@name='Vungle']/method[@name='init' and count(parameter)=5 and parameter[1][@type='java.util.Collection&lt;java.lang.String&gt;'] and parameter[2][@type='java.lang.String'] and parameter[3][@type='android.content.Context'] and parameter[4][@type='com.vungle.warren.InitCallback'] and parameter[5][@type='com.vungle.warren.PublisherDirectDownload']]"
		[Register ("init", "(Ljava/util/Collection;Ljava/lang/String;Landroid/content/Context;Lcom/vungle/warren/InitCallback;Lcom/vungle/warren/PublisherDirectDownload;)V", "")]
		[Obsolete ("deprecated")]
		public static unsafe void Init (global::System.Collections.Generic.ICollection<string>? placements, string? appId, global::Android.Content.Context? context, global::Com.Vungle.Warren.IInitCallback? callback, global::Com.Vungle.Warren.IPublisherDirectDownload? publisherDirectDownload)
		{
			// Obsolete variant of the placements overload with a PublisherDirectDownload added as
			// the fifth slot; it creates and releases the same two local references.
			if (id_init_Ljava_util_Collection_Ljava_lang_String_Landroid_content_Context_Lcom_vungle_warren_InitCallback_Lcom_vungle_warren_PublisherDirectDownload_ == IntPtr.Zero)
				id_init_Ljava_util_Collection_Ljava_lang_String_Landroid_content_Context_Lcom_vungle_warren_InitCallback_Lcom_vungle_warren_PublisherDirectDownload_ = JNIEnv.GetStaticMethodID (class_ref, "init", "(Ljava/util/Collection;Ljava/lang/String;Landroid/content/Context;Lcom/vungle/warren/InitCallback;Lcom/vungle/warren/PublisherDirectDownload;)V");
			IntPtr native_placements = JavaCollection<string>.ToLocalJniHandle (placements);
			IntPtr native_appId = JNIEnv.NewString (appId);
			try {
				JValue* __args = stackalloc JValue [5];
				__args [0] = new JValue (native_placements);
				__args [1] = new JValue (native_appId);
				__args [2] = new JValue (context);
				__args [3] = new JValue (callback);
				__args [4] = new JValue (publisherDirectDownload);
				JNIEnv.CallStaticVoidMethod  (class_ref, id_init_Ljava_util_Collection_Ljava_lang_String_Landroid_content_Context_Lcom_vungle_warren_InitCallback_Lcom_vungle_warren_PublisherDirectDownload_, __args);
			} finally {
				JNIEnv.DeleteLocalRef (native_placements);
				JNIEnv.DeleteLocalRef (native_appId);
			}
		}
		static IntPtr id_init_Ljava_util_Collection_Ljava_lang_String_Landroid_content_Context_Lcom_vungle_warren_InitCallback_Lcom_vungle_warren_PublisherDirectDownload_;

		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren']/class[@name='Vungle']/method[@name='loadAd' and count(parameter)=2 and parameter[1][@type='java.lang.String'] and parameter[2][@type='com.vungle.warren.LoadAdCallback']]"
		[Register ("loadAd", "(Ljava/lang/String;Lcom/vungle/warren/LoadAdCallback;)V", "")]
		public static unsafe void LoadAd (string? id, global::Com.Vungle.Warren.ILoadAdCallback? callback)
		{
			// Forwards the ID as a temporary Java string and the callback by handle to the void
			// Java loadAd method.
			if (id_loadAd_Ljava_lang_String_Lcom_vungle_warren_LoadAdCallback_ == IntPtr.Zero)
				id_loadAd_Ljava_lang_String_Lcom_vungle_warren_LoadAdCallback_ = JNIEnv.GetStaticMethodID (class_ref, "loadAd", "(Ljava/lang/String;Lcom/vungle/warren/LoadAdCallback;)V");
			IntPtr native_id = JNIEnv.NewString (id);
			try {
				JValue* __args = stackalloc JValue [2];
				__args [0] = new JValue (native_id);
				__args [1] = new JValue (callback);
				JNIEnv.CallStaticVoidMethod  (class_ref, id_loadAd_Ljava_lang_String_Lcom_vungle_warren_LoadAdCallback_, __args);
			} finally {
				JNIEnv.DeleteLocalRef (native_id);
			}
		}
		static IntPtr id_loadAd_Ljava_lang_String_Lcom_vungle_warren_LoadAdCallback_;

		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren']/class[@name='Vungle']/method[@name='loadAd' and count(parameter)=3 and parameter[1][@type='java.lang.String'] and parameter[2][@type='com.vungle.warren.LoadAdCallback'] and parameter[3][@type='com.vungle.warren.PublisherDirectDownload']]"
		[Register ("loadAd", "(Ljava/lang/String;Lcom/vungle/warren/LoadAdCallback;Lcom/vungle/warren/PublisherDirectDownload;)V", "")]
		public static unsafe void LoadAd (string? id, global::Com.Vungle.Warren.ILoadAdCallback? callback, global::Com.Vungle.Warren.IPublisherDirectDownload? pubsDownloadClient)
		{
			// Same as the two-argument LoadAd with a PublisherDirectDownload in slot 2; it keeps
			// its own cached ID for the longer signature.
			if (id_loadAd_Ljava_lang_String_Lcom_vungle_warren_LoadAdCallback_Lcom_vungle_warren_PublisherDirectDownload_ == IntPtr.Zero)
				id_loadAd_Ljava_lang_String_Lcom_vungle_warren_LoadAdCallback_Lcom_vungle_warren_PublisherDirectDownload_ = JNIEnv.GetStaticMethodID (class_ref, "loadAd", "(Ljava/lang/String;Lcom/vungle/warren/LoadAdCallback;Lcom/vungle/warren/PublisherDirectDownload;)V");
			IntPtr native_id = JNIEnv.NewString (id);
			try {
				JValue* __args = stackalloc JValue [3];
				__args [0] = new JValue (native_id);
				__args [1] = new JValue (callback);
				__args [2] = new JValue (pubsDownloadClient);
				JNIEnv.CallStaticVoidMethod  (class_ref, id_loadAd_Ljava_lang_String_Lcom_vungle_warren_LoadAdCallback_Lcom_vungle_warren_PublisherDirectDownload_, __args);
			} finally {
				JNIEnv.DeleteLocalRef (native_id);
			}
		}
		static IntPtr id_loadAd_Ljava_lang_String_Lcom_vungle_warren_LoadAdCallback_Lcom_vungle_warren_PublisherDirectDownload_;

		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren']/class[@name='Vungle']/method[@name='playAd' and count(parameter)=3 and parameter[1][@type='java.lang.String'] and parameter[2][@type='com.vungle.warren.AdConfig'] and parameter[3][@type='com.vungle.warren.PlayAdCallback']]"
		[Register ("playAd", "(Ljava/lang/String;Lcom/vungle/warren/AdConfig;Lcom/vungle/warren/PlayAdCallback;)V", "")]
		public static unsafe void PlayAd (string? id, global::Com.Vungle.Warren.AdConfig? settings, global::Com.Vungle.Warren.IPlayAdCallback? listener)
		{
			// settings is an AdConfig wrapper and listener is a callback, and both go in by
			// handle, so id is the only argument converted and released.
			if (id_playAd_Ljava_lang_String_Lcom_vungle_warren_AdConfig_Lcom_vungle_warren_PlayAdCallback_ == IntPtr.Zero)
				id_playAd_Ljava_lang_String_Lcom_vungle_warren_AdConfig_Lcom_vungle_warren_PlayAdCallback_ = JNIEnv.GetStaticMethodID (class_ref, "playAd", "(Ljava/lang/String;Lcom/vungle/warren/AdConfig;Lcom/vungle/warren/PlayAdCallback;)V");
			IntPtr native_id = JNIEnv.NewString (id);
			try {
				JValue* __args = stackalloc JValue [3];
				__args [0] = new JValue (native_id);
				__args [1] = new JValue (settings);
				__args [2] = new JValue (listener);
				JNIEnv.CallStaticVoidMethod  (class_ref, id_playAd_Ljava_lang_String_Lcom_vungle_warren_AdConfig_Lcom_vungle_warren_PlayAdCallback_, __args);
			} finally {
				JNIEnv.DeleteLocalRef (native_id);
			}
		}
		static IntPtr id_playAd_Ljava_lang_String_Lcom_vungle_warren_AdConfig_Lcom_vungle_warren_PlayAdCallback_;

		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren']/class[@name='Vungle']/method[@name='setHeaderBiddingCallback' and count(parameter)=1 and parameter[1][@type='com.vungle.warren.HeaderBiddingCallback']]"
		[Register ("setHeaderBiddingCallback", "(Lcom/vungle/warren/HeaderBiddingCallback;)V", "")]
		public static unsafe void SetHeaderBiddingCallback (global::Com.Vungle.Warren.IHeaderBiddingCallback? headerBiddingCallback)
		{
			// The only argument is a Java object passed by handle, so no local reference is made
			// and the method needs no try/finally.
			if (id_setHeaderBiddingCallback_Lcom_vungle_warren_HeaderBiddingCallback_ == IntPtr.Zero)
				id_setHeaderBiddingCallback_Lcom_vungle_warren_HeaderBiddingCallback_ = JNIEnv.GetStaticMethodID (class_ref, "setHeaderBiddingCallback", "(Lcom/vungle/warren/HeaderBiddingCallback;)V");
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (headerBiddingCallback);
			JNIEnv.CallStaticVoidMethod  (class_ref, id_setHeaderBiddingCallback_Lcom_vungle_warren_HeaderBiddingCallback_, __args);
		}
		static IntPtr id_setHeaderBiddingCallback_Lcom_vungle_warren_HeaderBiddingCallback_;

		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren']/class[@name='Vungle']/method[@name='setIncentivizedFields' and count(parameter)=5 and parameter[1][@type='java.lang.String'] and parameter[2][@type='java.lang.String'] and parameter[3][@type='java.lang.String'] and parameter[4][@type='java.lang.String'] and parameter[5][@type='java.lang.String']]"
		[Register ("setIncentivizedFields", "(Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;)V", "")]
		public static unsafe void SetIncentivizedFields (string? userID, string? title, string? body, string? keepWatching, string? close)
		{
			// The five String parameters map one to one onto five slots in the order userID,
			// title, body, keepWatching, close; every slot has the same JNI type, so swapping two
			// would pass the wrong text without any error.
			if (id_setIncentivizedFields_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_ == IntPtr.Zero)
				id_setIncentivizedFields_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_ = JNIEnv.GetStaticMethodID (class_ref, "setIncentivizedFields", "(Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;Ljava/lang/String;)V");
			// All five strings become Java local references before the try block, so each is alive
			// during the call and each is deleted in the finally block below.
			IntPtr native_userID = JNIEnv.NewString (userID);
			IntPtr native_title = JNIEnv.NewString (title);
			IntPtr native_body = JNIEnv.NewString (body);
			IntPtr native_keepWatching = JNIEnv.NewString (keepWatching);
			IntPtr native_close = JNIEnv.NewString (close);
			try {
				JValue* __args = stackalloc JValue [5];
				__args [0] = new JValue (native_userID);
				__args [1] = new JValue (native_title);
				__args [2] = new JValue (native_body);
				__args [3] = new JValue (native_keepWatching);
				__args [4] = new JValue (native_close);
				JNIEnv.CallStaticVoidMethod  (class_ref, id_setIncentivizedFields_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_, __args);
			} finally {
				// Each of the five local references created above is released, one for each
				// NewString call.
				JNIEnv.DeleteLocalRef (native_userID);
				JNIEnv.DeleteLocalRef (native_title);
				JNIEnv.DeleteLocalRef (native_body);
				JNIEnv.DeleteLocalRef (native_keepWatching);
				JNIEnv.DeleteLocalRef (native_close);
			}
		}
		static IntPtr id_setIncentivizedFields_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_Ljava_lang_String_;

		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren']/class[@name='Vungle']/method[@name='setUserLegacyID' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		[Register ("setUserLegacyID", "(Ljava/lang/String;)V", "")]
		public static unsafe void SetUserLegacyID (string? legacyId)
		{
			// One String argument and a void result, with the same create, call and delete
			// sequence as the other single-string methods.
			if (id_setUserLegacyID_Ljava_lang_String_ == IntPtr.Zero)
				id_setUserLegacyID_Ljava_lang_String_ = JNIEnv.GetStaticMethodID (class_ref, "setUserLegacyID", "(Ljava/lang/String;)V");
			IntPtr native_legacyId = JNIEnv.NewString (legacyId);
			try {
				JValue* __args = stackalloc JValue [1];
				__args [0] = new JValue (native_legacyId);
				JNIEnv.CallStaticVoidMethod  (class_ref, id_setUserLegacyID_Ljava_lang_String_, __args);
			} finally {
				JNIEnv.DeleteLocalRef (native_legacyId);
			}
		}
		static IntPtr id_setUserLegacyID_Ljava_lang_String_;

		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren']/class[@name='Vungle']/method[@name='updateConsentStatus' and count(parameter)=2 and parameter[1][@type='com.vungle.warren.Vungle.Consent'] and parameter[2][@type='java.lang.String']]"
		[Register ("updateConsentStatus", "(Lcom/vungle/warren/Vungle$Consent;Ljava/lang/String;)V", "")]
		public static unsafe void UpdateConsentStatus (global::Com.Vungle.Warren.Vungle.Consent? status, string? consentMessageVersion)
		{
			if (id_updateConsentStatus_Lcom_vungle_warren_Vungle_Consent_Ljava_lang_String_ == IntPtr.Zero)
				id_updateConsentStatus_Lcom_vungle_warren_Vungle_Consent_Ljava_lang_String_ = JNIEnv.GetStaticMethodID (class_ref, "updateConsentStatus", "(Lcom/vungle/warren/Vungle$Consent;Ljava/lang/String;)V");
			// Only consentMessageVersion is converted; status is a Consent wrapper that already
			// holds a Java enum reference.
			IntPtr native_consentMessageVersion = JNIEnv.NewString (consentMessageVersion);
			try {
				JValue* __args = stackalloc JValue [2];
				// A Consent value such as Consent.OptedIn goes into slot 0 by its handle, matching
				// the Consent type that comes first in the signature.
				__args [0] = new JValue (status);
				__args [1] = new JValue (native_consentMessageVersion);
				JNIEnv.CallStaticVoidMethod  (class_ref, id_updateConsentStatus_Lcom_vungle_warren_Vungle_Consent_Ljava_lang_String_, __args);
			} finally {
				JNIEnv.DeleteLocalRef (native_consentMessageVersion);
			}
		}
		static IntPtr id_updateConsentStatus_Lcom_vungle_warren_Vungle_Consent_Ljava_lang_String_;

		/// <java-name>com/vungle/warren/Vungle$Consent</java-name>
		[global::Android.Runtime.Register ("com/vungle/warren/Vungle$Consent", DoNotGenerateAcw=true)]
		public sealed class Consent : global::Java.Lang.Enum
		{
			/// <summary>
			/// Class handle for the nested Java enum; new hides the base field so this enum caches
			/// its own handle apart from the outer class.
			/// </summary>
			internal static new IntPtr java_class_handle;
			internal static new IntPtr class_ref {
				get {
					// The $ in the name is JNI notation for a nested class.
					return JNIEnv.FindClass ("com/vungle/warren/Vungle$Consent", ref java_class_handle);
				}
			}

			protected override IntPtr ThresholdClass {
				get { return class_ref; }
			}

			protected override global::System.Type ThresholdType {
				get { return typeof (Consent); }
			}


			/// <summary>
			/// Outside code cannot construct a Consent directly; the members here obtain instances
			/// by wrapping references returned by Java.
			/// </summary>
			internal Consent (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
			{
			}

			// Metadata.xml XPath field reference: path="/api/package[@name='com.vungle.warren']/class[@name='Vungle.Consent']/field[@name='OPTED_IN']"
			[Register ("OPTED_IN")]
			public static global::Com.Vungle.Warren.Vungle.Consent OptedIn {
				get {
					// Field IDs are cached the same way as method IDs; the type descriptor names
					// the enum itself because each constant is a static field of its own enum
					// type.
					if (OPTED_IN_jfieldId == IntPtr.Zero)
						OPTED_IN_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "OPTED_IN", "Lcom/vungle/warren/Vungle$Consent;");
					// Each read fetches the static field again and gets a fresh local reference,
					// which GetObject then takes over.
					IntPtr __ret = JNIEnv.GetStaticObjectField (class_ref, OPTED_IN_jfieldId);
					return global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Vungle.Consent> (__ret, JniHandleOwnership.TransferLocalRef);
				}
			}

			// Metadata.xml XPath field reference: path="/api/package[@name='com.vungle.warren']/class[@name='Vungle.Consent']/field[@name='OPTED_OUT']"
			[Register ("OPTED_OUT")]
			public static global::Com.Vungle.Warren.Vungle.Consent OptedOut {
				// Mirrors OptedIn against the OPTED_OUT field, with its own cached field ID.
				get {
					if (OPTED_OUT_jfieldId == IntPtr.Zero)
						OPTED_OUT_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "OPTED_OUT", "Lcom/vungle/warren/Vungle$Consent;");
					IntPtr __ret = JNIEnv.GetStaticObjectField (class_ref, OPTED_OUT_jfieldId);
					return global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Vungle.Consent> (__ret, JniHandleOwnership.TransferLocalRef);
				}
			}
			/// <summary>
			/// Cached field IDs for the two constants, zero until the matching property is first
			/// read.
			/// </summary>
			static IntPtr OPTED_IN_jfieldId;
			static IntPtr OPTED_OUT_jfieldId;

			// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren']/class[@name='Vungle.Consent']/method[@name='valueOf' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
			[Register ("valueOf", "(Ljava/lang/String;)Lcom/vungle/warren/Vungle$Consent;", "")]
			public static unsafe global::Com.Vungle.Warren.Vungle.Consent ValueOf (string? name)
			{
				// valueOf is the standard Java enum lookup by constant name and matches names
				// exactly, so "OPTED_IN" resolves to the same constant as OptedIn, while "OptedIn"
				// matches nothing and Java throws.
				if (id_valueOf_Ljava_lang_String_ == IntPtr.Zero)
					id_valueOf_Ljava_lang_String_ = JNIEnv.GetStaticMethodID (class_ref, "valueOf", "(Ljava/lang/String;)Lcom/vungle/warren/Vungle$Consent;");
				IntPtr native_name = JNIEnv.NewString (name);
				try {
					JValue* __args = stackalloc JValue [1];
					__args [0] = new JValue (native_name);
					// The returned constant reference is handed to GetObject and wrapped as
					// Consent, while the name string is released in the finally block.
					global::Com.Vungle.Warren.Vungle.Consent __ret = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Vungle.Consent> (JNIEnv.CallStaticObjectMethod  (class_ref, id_valueOf_Ljava_lang_String_, __args), JniHandleOwnership.TransferLocalRef);
					return __ret;
				} finally {
					JNIEnv.DeleteLocalRef (native_name);
				}
			}
			static IntPtr id_valueOf_Ljava_lang_String_;

			// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren']/class[@name='Vungle.Consent']/method[@name='values' and count(parameter)=0]"
			[Register ("values", "()[Lcom/vungle/warren/Vungle$Consent;", "")]
			public static global::Com.Vungle.Warren.Vungle.Consent[] Values ()
			{
				// The Java values method returns a new array of all enum constants in declaration
				// order.
				if (id_values == IntPtr.Zero)
					id_values = JNIEnv.GetStaticMethodID (class_ref, "values", "()[Lcom/vungle/warren/Vungle$Consent;");
				// GetArray converts the Java array into a managed array with element type Consent
				// and takes over the array reference; it returns a plain Array, so the cast to
				// Consent[] is needed.
				return (global::Com.Vungle.Warren.Vungle.Consent[]) JNIEnv.GetArray (JNIEnv.CallStaticObjectMethod  (class_ref, id_values), JniHandleOwnership.TransferLocalRef, typeof (global::Com.Vungle.Warren.Vungle.Consent));
			}
			static IntPtr id_values;
		}
	}
}
