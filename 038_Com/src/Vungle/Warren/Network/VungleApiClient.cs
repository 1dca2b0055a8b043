/*
 * Exposes a Java class's static methods and its nested Java enum to managed code through JNI, and
 * defines the ManufacturerAmazon constant, which lives in managed code alone. Each member follows
 * one path: resolve the class reference through FindClass, look up and cache the method or field
 * ID in a static IntPtr on first use, turn managed strings into Java local references, pack
 * arguments into a stack-allocated JValue array in signature order, make the call, and delete the
 * string references in a finally block. Returned Java objects are wrapped by GetObject or
 * GetArray, which take over the returned local reference. The nested WrapperFramework wrapper
 * supplies the enum values that AddWrapperInfo takes. The cached class handles and IDs are static
 * state shared by all callers.
 */
using System;
using Android.Runtime;
using Com.Vungle.Warren;


namespace Com.Vungle.Warren.Network
{
	// Metadata.xml XPath class reference: path="/api/package[@name='com.vungle.warren.network']/class[@name='VungleApiClient']"
	[global::Android.Runtime.Register ("com/vungle/warren/network/VungleApiClient", DoNotGenerateAcw=true)]
	public class VungleApiClient : global::Java.Lang.Object {
		// Metadata.xml XPath field reference: path="/api/package[@name='com.vungle.warren.network']/class[@name='VungleApiClient']/field[@name='MANUFACTURER_AMAZON']"
		[Register ("MANUFACTURER_AMAZON")]
		public const string ManufacturerAmazon = (string) "Amazon";
		/// <summary>
		/// Holds the Java class reference once FindClass has resolved it, so later lookups skip the
		/// class search. The new modifier hides the base member of the same name, so this type
		/// keeps its own handle apart from Java.Lang.Object's.
		/// </summary>
		internal static new IntPtr java_class_handle;
		/// <summary>
		/// Every method ID, field ID and static call in the outer class goes through this
		/// reference, so it is resolved before any ID lookup.
		/// </summary>
		internal static new IntPtr class_ref {
			get {
				return JNIEnv.FindClass ("com/vungle/warren/network/VungleApiClient", ref java_class_handle);
			}
		}

		/// <summary>
		/// Java.Lang.Object uses this class and the type below to tell an instance of exactly this
		/// bound type from a managed subclass; both point at the same Java class so the two agree.
		/// </summary>
		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		protected override global::System.Type ThresholdType {
			get { return typeof (VungleApiClient); }
		}

		/// <summary>
		/// Used by the runtime to wrap a Java object that already exists; transfer says whether the
		/// wrapper takes over the incoming reference or leaves it to the caller.
		/// </summary>
		protected VungleApiClient (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		/// <summary>
		/// Holds the method ID for addWrapperInfo. It stays zero until the first call, and the ID
		/// stays valid while the class stays loaded, so one lookup serves every later call.
		/// </summary>
		static IntPtr id_addWrapperInfo_Lcom_vungle_warren_network_VungleApiClient_WrapperFramework_Ljava_lang_String_;
		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.network']/class[@name='VungleApiClient']/method[@name='addWrapperInfo' and count(parameter)=2 and parameter[1][@type='com.vungle.warren.network.VungleApiClient.WrapperFramework'] and parameter[2][@type='java.lang.String']]"
		[Register ("addWrapperInfo", "(Lcom/vungle/warren/network/VungleApiClient$WrapperFramework;Ljava/lang/String;)V", "")]
		public static unsafe void AddWrapperInfo (global::Com.Vungle.Warren.Network.VungleApiClient.WrapperFramework wrapperFramework, string wrapperFrameworkVersion)
		{
			// Only the first call pays for GetStaticMethodID. The signature string must match the
			// Java declaration exactly, or the lookup fails and surfaces as an exception.
			if (id_addWrapperInfo_Lcom_vungle_warren_network_VungleApiClient_WrapperFramework_Ljava_lang_String_ == IntPtr.Zero)
				id_addWrapperInfo_Lcom_vungle_warren_network_VungleApiClient_WrapperFramework_Ljava_lang_String_ = JNIEnv.GetStaticMethodID (class_ref, "addWrapperInfo", "(Lcom/vungle/warren/network/VungleApiClient$WrapperFramework;Ljava/lang/String;)V");
			// The managed string becomes a Java string local reference. It is created before the
			// try, so the finally only ever deletes a reference that exists.
			IntPtr native_wrapperFrameworkVersion = JNIEnv.NewString (wrapperFrameworkVersion);
			try {
				// stackalloc gives a two-slot argument array on the stack with no heap allocation,
				// released when the method returns; slots follow the signature, WrapperFramework
				// first and String second.
				JValue* __args = stackalloc JValue [2];
				// The enum value travels by its existing Java handle, so no new local reference is
				// made here and none has to be deleted.
				__args [0] = new JValue (wrapperFramework);
				__args [1] = new JValue (native_wrapperFrameworkVersion);
				// A Java exception thrown by the call is raised as a managed exception, and the
				// finally below still runs.
				JNIEnv.CallStaticVoidMethod (class_ref, id_addWrapperInfo_Lcom_vungle_warren_network_VungleApiClient_WrapperFramework_Ljava_lang_String_, __args);
			} finally {
				// Releases the string reference. Local references otherwise stay alive until
				// control returns to Java, so a loop of calls on one thread would keep filling the
				// local reference table.
				JNIEnv.DeleteLocalRef (native_wrapperFrameworkVersion);
			}
		}

		/// <summary>
		/// Method ID cache for getMoatEnabled, filled on the first read of MoatEnabled.
		/// </summary>
		static IntPtr id_getMoatEnabled;
		/// <summary>
		/// Nothing is cached but the ID, so each read asks Java again and gives whatever value the
		/// Java side holds at that moment.
		/// </summary>
		public static bool MoatEnabled {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.network']/class[@name='VungleApiClient']/method[@name='getMoatEnabled' and count(parameter)=0]"
			[Register ("getMoatEnabled", "()Z", "GetGetMoatEnabledHandler")]
			get {
				if (id_getMoatEnabled == IntPtr.Zero)
					id_getMoatEnabled = JNIEnv.GetStaticMethodID (class_ref, "getMoatEnabled", "()Z");
				// The call takes no arguments, so no JValue array is built, and the Java boolean
				// comes back as a managed bool.
				return JNIEnv.CallStaticBooleanMethod  (class_ref, id_getMoatEnabled);
			}
		}

		/// <summary>
		/// Method ID cache for init; the field name spells out the four parameter types, so an
		/// overload with another parameter list would need a field of its own.
		/// </summary>
		static IntPtr id_init_Landroid_content_Context_Ljava_lang_String_Ljava_lang_String_Lcom_vungle_warren_Storage_;
		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.network']/class[@name='VungleApiClient']/method[@name='init' and count(parameter)=4 and parameter[1][@type='android.content.Context'] and parameter[2][@type='java.lang.String'] and parameter[3][@type='java.lang.String'] and parameter[4][@type='com.vungle.warren.Storage']]"
		[Register ("init", "(Landroid/content/Context;Ljava/lang/String;Ljava/lang/String;Lcom/vungle/warren/Storage;)V", "")]
		public static unsafe void Init (global::Android.Content.Context context, string appID, string cacheDir, global::Com.Vungle.Warren.Storage storage)
		{
			if (id_init_Landroid_content_Context_Ljava_lang_String_Ljava_lang_String_Lcom_vungle_warren_Storage_ == IntPtr.Zero)
				id_init_Landroid_content_Context_Ljava_lang_String_Ljava_lang_String_Lcom_vungle_warren_Storage_ = JNIEnv.GetStaticMethodID (class_ref, "init", "(Landroid/content/Context;Ljava/lang/String;Ljava/lang/String;Lcom/vungle/warren/Storage;)V");
			// Only the two strings need new Java references; context and storage are already Java
			// objects and travel by their handles.
			IntPtr native_appID = JNIEnv.NewString (appID);
			IntPtr native_cacheDir = JNIEnv.NewString (cacheDir);
			try {
				// Four slots in signature order: Context, String, String, Storage. Swapping appID
				// and cacheDir would still match the signature, since both are strings, but Java
				// would receive each value in the other's place.
				JValue* __args = stackalloc JValue [4];
				__args [0] = new JValue (context);
				__args [1] = new JValue (native_appID);
				__args [2] = new JValue (native_cacheDir);
				// storage is passed by its handle in the same way as context, so its wrapper keeps
				// ownership.
				__args [3] = new JValue (storage);
				JNIEnv.CallStaticVoidMethod (class_ref, id_init_Landroid_content_Context_Ljava_lang_String_Ljava_lang_String_Lcom_vungle_warren_Storage_, __args);
			} finally {
				// One delete for each NewString above; context and storage are left alone because
				// their managed wrappers own those references.
				JNIEnv.DeleteLocalRef (native_appID);
				JNIEnv.DeleteLocalRef (native_cacheDir);
			}
		}

		/// <summary>
		/// Method ID cache for pingTPAT, looked up on the first call.
		/// </summary>
		static IntPtr id_pingTPAT_Ljava_lang_String_;
		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.network']/class[@name='VungleApiClient']/method[@name='pingTPAT' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		[Register ("pingTPAT", "(Ljava/lang/String;)V", "")]
		public static unsafe void PingTPAT (string url)
		{
			if (id_pingTPAT_Ljava_lang_String_ == IntPtr.Zero)
				id_pingTPAT_Ljava_lang_String_ = JNIEnv.GetStaticMethodID (class_ref, "pingTPAT", "(Ljava/lang/String;)V");
			// url becomes a Java string local reference that lives only for this call.
			IntPtr native_url = JNIEnv.NewString (url);
			try {
				// One slot, matching the single String parameter.
				JValue* __args = stackalloc JValue [1];
				__args [0] = new JValue (native_url);
				JNIEnv.CallStaticVoidMethod (class_ref, id_pingTPAT_Ljava_lang_String_, __args);
			} finally {
				// Released even when the Java call throws.
				JNIEnv.DeleteLocalRef (native_url);
			}
		}

		/// <summary>
		/// Method ID cache for updateIMEI; the Z suffix in the field name matches the boolean in
		/// the JNI signature.
		/// </summary>
		static IntPtr id_updateIMEI_Ljava_lang_String_Z;
		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.network']/class[@name='VungleApiClient']/method[@name='updateIMEI' and count(parameter)=2 and parameter[1][@type='java.lang.String'] and parameter[2][@type='boolean']]"
		[Register ("updateIMEI", "(Ljava/lang/String;Z)V", "")]
		public static unsafe void UpdateIMEI (string imei, bool shouldTransmit)
		{
			if (id_updateIMEI_Ljava_lang_String_Z == IntPtr.Zero)
				id_updateIMEI_Ljava_lang_String_Z = JNIEnv.GetStaticMethodID (class_ref, "updateIMEI", "(Ljava/lang/String;Z)V");
			IntPtr native_imei = JNIEnv.NewString (imei);
			try {
				JValue* __args = stackalloc JValue [2];
				// Slot 0 holds the string reference and slot 1 the bool, as
				// "(Ljava/lang/String;Z)V" requires: String, then boolean, returning void.
				__args [0] = new JValue (native_imei);
				__args [1] = new JValue (shouldTransmit);
				JNIEnv.CallStaticVoidMethod (class_ref, id_updateIMEI_Ljava_lang_String_Z, __args);
			} finally {
				// Only the string needs releasing; the bool is carried by value inside its JValue.
				JNIEnv.DeleteLocalRef (native_imei);
			}
		}

		// Metadata.xml XPath class reference: path="/api/package[@name='com.vungle.warren.network']/class[@name='VungleApiClient.WrapperFramework']"
		[global::Android.Runtime.Register ("com/vungle/warren/network/VungleApiClient$WrapperFramework", DoNotGenerateAcw=true)]
		public sealed class WrapperFramework : global::Java.Lang.Enum {
			/// <summary>
			/// The nested enum keeps its own class cache. Its JNI name joins outer and inner class
			/// with $, the form JNI uses for nested classes.
			/// </summary>
			internal static new IntPtr java_class_handle;
			internal static new IntPtr class_ref {
				get {
					return JNIEnv.FindClass ("com/vungle/warren/network/VungleApiClient$WrapperFramework", ref java_class_handle);
				}
			}

			/// <summary>
			/// The same threshold pair as the outer class, pointed at the enum class.
			/// </summary>
			protected override IntPtr ThresholdClass {
				get { return class_ref; }
			}

			protected override global::System.Type ThresholdType {
				get { return typeof (WrapperFramework); }
			}

			/// <summary>
			/// Internal, so outside code cannot build new values; instances come only from the
			/// static properties, ValueOf or Values, each wrapping an object that Java already
			/// holds.
			/// </summary>
			internal WrapperFramework (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}


			/// <summary>
			/// Field ID cache for the admob constant; the first read looks up the field and later
			/// reads reuse the ID.
			/// </summary>
			static IntPtr admob_jfieldId;
			// Metadata.xml XPath field reference: path="/api/package[@name='com.vungle.warren.network']/class[@name='VungleApiClient.WrapperFramework']/field[@name='admob']"
			[Register ("admob")]
			public static global::Com.Vungle.Warren.Network.VungleApiClient.WrapperFramework Admob {
				// Each read goes through JNI again rather than storing the wrapper, so a caller
				// that uses a constant often can keep the returned value.
				get {
					if (admob_jfieldId == IntPtr.Zero)
						admob_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "admob", "Lcom/vungle/warren/network/VungleApiClient$WrapperFramework;");
					// The type string names the enum class itself, because every constant is
					// declared with that type.
					IntPtr __ret = JNIEnv.GetStaticObjectField (class_ref, admob_jfieldId);
					// TransferLocalRef hands the reference from GetStaticObjectField to the
					// wrapper, which releases it, so no DeleteLocalRef follows.
					return global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Network.VungleApiClient.WrapperFramework> (__ret, JniHandleOwnership.TransferLocalRef);
				}
			}

			/// <summary>
			/// Same pattern as Admob: cached field ID, a fresh static field read, and a wrapper
			/// that takes over the local reference.
			/// </summary>
			static IntPtr adtoapp_jfieldId;
			// Metadata.xml XPath field reference: path="/api/package[@name='com.vungle.warren.network']/class[@name='VungleApiClient.WrapperFramework']/field[@name='adtoapp']"
			[Register ("adtoapp")]
			public static global::Com.Vungle.Warren.Network.VungleApiClient.WrapperFramework Adtoapp {
				get {
					if (adtoapp_jfieldId == IntPtr.Zero)
						adtoapp_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "adtoapp", "Lcom/vungle/warren/network/VungleApiClient$WrapperFramework;");
					IntPtr __ret = JNIEnv.GetStaticObjectField (class_ref, adtoapp_jfieldId);
					return global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Network.VungleApiClient.WrapperFramework> (__ret, JniHandleOwnership.TransferLocalRef);
				}
			}

			static IntPtr aerserv_jfieldId;
			// Metadata.xml XPath field reference: path="/api/package[@name='com.vungle.warren.network']/class[@name='VungleApiClient.WrapperFramework']/field[@name='aerserv']"
			[Register ("aerserv")]
			public static global::Com.Vungle.Warren.Network.VungleApiClient.WrapperFramework Aerserv {
				get {
					if (aerserv_jfieldId == IntPtr.Zero)
						aerserv_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "aerserv", "Lcom/vungle/warren/network/VungleApiClient$WrapperFramework;");
					IntPtr __ret = JNIEnv.GetStaticObjectField (class_ref, aerserv_jfieldId);
					return global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Network.VungleApiClient.WrapperFramework> (__ret, JniHandleOwnership.TransferLocalRef);
				}
			}

			/// <summary>
			/// The Java field name "air" is matched exactly, case included; the managed property
			/// name only changes the case of the first letter.
			/// </summary>
			static IntPtr air_jfieldId;
			// Metadata.xml XPath field reference: path="/api/package[@name='com.vungle.warren.network']/class[@name='VungleApiClient.WrapperFramework']/field[@name='air']"
			[Register ("air")]
			public static global::Com.Vungle.Warren.Network.VungleApiClient.WrapperFramework Air {
				get {
					if (air_jfieldId == IntPtr.Zero)
						air_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "air", "Lcom/vungle/warren/network/VungleApiClient$WrapperFramework;");
					IntPtr __ret = JNIEnv.GetStaticObjectField (class_ref, air_jfieldId);
					return global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Network.VungleApiClient.WrapperFramework> (__ret, JniHandleOwnership.TransferLocalRef);
				}
			}

			static IntPtr appodeal_jfieldId;
			// Metadata.xml XPath field reference: path="/api/package[@name='com.vungle.warren.network']/class[@name='VungleApiClient.WrapperFramework']/field[@name='appodeal']"
			[Register ("appodeal")]
			public static global::Com.Vungle.Warren.Network.VungleApiClient.WrapperFramework Appodeal {
				get {
					if (appodeal_jfieldId == IntPtr.Zero)
						appodeal_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "appodeal", "Lcom/vungle/warren/network/VungleApiClient$WrapperFramework;");
					IntPtr __ret = JNIEnv.GetStaticObjectField (class_ref, appodeal_jfieldId);
					return global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Network.VungleApiClient.WrapperFramework> (__ret, JniHandleOwnership.TransferLocalRef);
				}
			}

			/// <summary>
			/// Field names may contain digits, as "cocos2dx" does; the JNI lookup uses the Java
			/// name unchanged.
			/// </summary>
			static IntPtr cocos2dx_jfieldId;
			// Metadata.xml XPath field reference: path="/api/package[@name='com.vungle.warren.network']/class[@name='VungleApiClient.WrapperFramework']/field[@name='cocos2dx']"
			[Register ("cocos2dx")]
			public static global::Com.Vungle.Warren.Network.VungleApiClient.WrapperFramework Cocos2dx {
				get {
					if (cocos2dx_jfieldId == IntPtr.Zero)
						cocos2dx_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "cocos2dx", "Lcom/vungle/warren/network/VungleApiClient$WrapperFramework;");
					IntPtr __ret = JNIEnv.GetStaticObjectField (class_ref, cocos2dx_jfieldId);
					return global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Network.VungleApiClient.WrapperFramework> (__ret, JniHandleOwnership.TransferLocalRef);
				}
			}

			static IntPtr corona_jfieldId;
			// Metadata.xml XPath field reference: path="/api/package[@name='com.vungle.warren.network']/class[@name='VungleApiClient.WrapperFramework']/field[@name='corona']"
			[Register ("corona")]
			public static global::Com.Vungle.Warren.Network.VungleApiClient.WrapperFramework Corona {
				get {
					if (corona_jfieldId == IntPtr.Zero)
						corona_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "corona", "Lcom/vungle/warren/network/VungleApiClient$WrapperFramework;");
					IntPtr __ret = JNIEnv.GetStaticObjectField (class_ref, corona_jfieldId);
					return global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Network.VungleApiClient.WrapperFramework> (__ret, JniHandleOwnership.TransferLocalRef);
				}
			}

			/// <summary>
			/// Like the other constants, the field ID is resolved lazily, so a name missing from
			/// the loaded Java class fails only on the first read of this property.
			/// </summary>
			static IntPtr dfp_jfieldId;
			// Metadata.xml XPath field reference: path="/api/package[@name='com.vungle.warren.network']/class[@name='VungleApiClient.WrapperFramework']/field[@name='dfp']"
			[Register ("dfp")]
			public static global::Com.Vungle.Warren.Network.VungleApiClient.WrapperFramework Dfp {
				get {
					if (dfp_jfieldId == IntPtr.Zero)
						dfp_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "dfp", "Lcom/vungle/warren/network/VungleApiClient$WrapperFramework;");
					IntPtr __ret = JNIEnv.GetStaticObjectField (class_ref, dfp_jfieldId);
					return global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Network.VungleApiClient.WrapperFramework> (__ret, JniHandleOwnership.TransferLocalRef);
				}
			}

			static IntPtr fyber_jfieldId;
			// Metadata.xml XPath field reference: path="/api/package[@name='com.vungle.warren.network']/class[@name='VungleApiClient.WrapperFramework']/field[@name='fyber']"
			[Register ("fyber")]
			public static global::Com.Vungle.Warren.Network.VungleApiClient.WrapperFramework Fyber {
				get {
					if (fyber_jfieldId == IntPtr.Zero)
						fyber_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "fyber", "Lcom/vungle/warren/network/VungleApiClient$WrapperFramework;");
					IntPtr __ret = JNIEnv.GetStaticObjectField (class_ref, fyber_jfieldId);
					return global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Network.VungleApiClient.WrapperFramework> (__ret, JniHandleOwnership.TransferLocalRef);
				}
			}

			static IntPtr heyzap_jfieldId;
			// Metadata.xml XPath field reference: path="/api/package[@name='com.vungle.warren.network']/class[@name='VungleApiClient.WrapperFramework']/field[@name='heyzap']"
			[Register ("heyzap")]
			public static global::Com.Vungle.Warren.Network.VungleApiClient.WrapperFramework Heyzap {
				get {
					if (heyzap_jfieldId == IntPtr.Zero)
						heyzap_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "heyzap", "Lcom/vungle/warren/network/VungleApiClient$WrapperFramework;");
					IntPtr __ret = JNIEnv.GetStaticObjectField (class_ref, heyzap_jfieldId);
					return global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Network.VungleApiClient.WrapperFramework> (__ret, JniHandleOwnership.TransferLocalRef);
				}
			}

			static IntPtr ironsource_jfieldId;
			// Metadata.xml XPath field reference: path="/api/package[@name='com.vungle.warren.network']/class[@name='VungleApiClient.WrapperFramework']/field[@name='ironsource']"
			[Register ("ironsource")]
			public static global::Com.Vungle.Warren.Network.VungleApiClient.WrapperFramework Ironsource {
				get {
					if (ironsource_jfieldId == IntPtr.Zero)
						ironsource_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "ironsource", "Lcom/vungle/warren/network/VungleApiClient$WrapperFramework;");
					IntPtr __ret = JNIEnv.GetStaticObjectField (class_ref, ironsource_jfieldId);
					return global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Network.VungleApiClient.WrapperFramework> (__ret, JniHandleOwnership.TransferLocalRef);
				}
			}

			static IntPtr marmalade_jfieldId;
			// Metadata.xml XPath field reference: path="/api/package[@name='com.vungle.warren.network']/class[@name='VungleApiClient.WrapperFramework']/field[@name='marmalade']"
			[Register ("marmalade")]
			public static global::Com.Vungle.Warren.Network.VungleApiClient.WrapperFramework Marmalade {
				get {
					if (marmalade_jfieldId == IntPtr.Zero)
						marmalade_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "marmalade", "Lcom/vungle/warren/network/VungleApiClient$WrapperFramework;");
					IntPtr __ret = JNIEnv.GetStaticObjectField (class_ref, marmalade_jfieldId);
					return global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Network.VungleApiClient.WrapperFramework> (__ret, JniHandleOwnership.TransferLocalRef);
				}
			}

			static IntPtr mopub_jfieldId;
			// Metadata.xml XPath field reference: path="/api/package[@name='com.vungle.warren.network']/class[@name='VungleApiClient.WrapperFramework']/field[@name='mopub']"
			[Register ("mopub")]
			public static global::Com.Vungle.Warren.Network.VungleApiClient.WrapperFramework Mopub {
				get {
					if (mopub_jfieldId == IntPtr.Zero)
						mopub_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "mopub", "Lcom/vungle/warren/network/VungleApiClient$WrapperFramework;");
					IntPtr __ret = JNIEnv.GetStaticObjectField (class_ref, mopub_jfieldId);
					return global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Network.VungleApiClient.WrapperFramework> (__ret, JniHandleOwnership.TransferLocalRef);
				}
			}

			/// <summary>
			/// Java's none constant is a real enum value, not a null reference, so it can be passed
			/// to AddWrapperInfo like any other constant.
			/// </summary>
			static IntPtr none_jfieldId;
			// Metadata.xml XPath field reference: path="/api/package[@name='com.vungle.warren.network']/class[@name='VungleApiClient.WrapperFramework']/field[@name='none']"
			[Register ("none")]
			public static global::Com.Vungle.Warren.Network.VungleApiClient.WrapperFramework None {
				get {
					if (none_jfieldId == IntPtr.Zero)
						none_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "none", "Lcom/vungle/warren/network/VungleApiClient$WrapperFramework;");
					IntPtr __ret = JNIEnv.GetStaticObjectField (class_ref, none_jfieldId);
					return global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Network.VungleApiClient.WrapperFramework> (__ret, JniHandleOwnership.TransferLocalRef);
				}
			}

			static IntPtr tapdaq_jfieldId;
			// Metadata.xml XPath field reference: path="/api/package[@name='com.vungle.warren.network']/class[@name='VungleApiClient.WrapperFramework']/field[@name='tapdaq']"
			[Register ("tapdaq")]
			public static global::Com.Vungle.Warren.Network.VungleApiClient.WrapperFramework Tapdaq {
				get {
					if (tapdaq_jfieldId == IntPtr.Zero)
						tapdaq_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "tapdaq", "Lcom/vungle/warren/network/VungleApiClient$WrapperFramework;");
					IntPtr __ret = JNIEnv.GetStaticObjectField (class_ref, tapdaq_jfieldId);
					return global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Network.VungleApiClient.WrapperFramework> (__ret, JniHandleOwnership.TransferLocalRef);
				}
			}

			/// <summary>
			/// Reading two different constants costs two separate field ID lookups, because each
			/// property has its own cache.
			/// </summary>
			static IntPtr unity_jfieldId;
			// Metadata.xml XPath field reference: path="/api/package[@name='com.vungle.warren.network']/class[@name='VungleApiClient.WrapperFramework']/field[@name='unity']"
			[Register ("unity")]
			public static global::Com.Vungle.Warren.Network.VungleApiClient.WrapperFramework Unity {
				get {
					if (unity_jfieldId == IntPtr.Zero)
						unity_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "unity", "Lcom/vungle/warren/network/VungleApiClient$WrapperFramework;");
					IntPtr __ret = JNIEnv.GetStaticObjectField (class_ref, unity_jfieldId);
					return global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Network.VungleApiClient.WrapperFramework> (__ret, JniHandleOwnership.TransferLocalRef);
				}
			}

			static IntPtr upsight_jfieldId;
			// Metadata.xml XPath field reference: path="/api/package[@name='com.vungle.warren.network']/class[@name='VungleApiClient.WrapperFramework']/field[@name='upsight']"
			[Register ("upsight")]
			public static global::Com.Vungle.Warren.Network.VungleApiClient.WrapperFramework Upsight {
				get {
					if (upsight_jfieldId == IntPtr.Zero)
						upsight_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "upsight", "Lcom/vungle/warren/network/VungleApiClient$WrapperFramework;");
					IntPtr __ret = JNIEnv.GetStaticObjectField (class_ref, upsight_jfieldId);
					return global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Network.VungleApiClient.WrapperFramework> (__ret, JniHandleOwnership.TransferLocalRef);
				}
			}

			/// <summary>
			/// Method ID cache for valueOf, the static method that every Java enum has.
			/// </summary>
			static IntPtr id_valueOf_Ljava_lang_String_;
			// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.network']/class[@name='VungleApiClient.WrapperFramework']/method[@name='valueOf' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
			[Register ("valueOf", "(Ljava/lang/String;)Lcom/vungle/warren/network/VungleApiClient$WrapperFramework;", "")]
			public static unsafe global::Com.Vungle.Warren.Network.VungleApiClient.WrapperFramework ValueOf (string name)
			{
				if (id_valueOf_Ljava_lang_String_ == IntPtr.Zero)
					id_valueOf_Ljava_lang_String_ = JNIEnv.GetStaticMethodID (class_ref, "valueOf", "(Ljava/lang/String;)Lcom/vungle/warren/network/VungleApiClient$WrapperFramework;");
				// Java's valueOf matches constant names exactly: "unity" gives the Unity constant,
				// while "Unity" finds nothing and Java throws IllegalArgumentException, which
				// surfaces as a managed exception.
				IntPtr native_name = JNIEnv.NewString (name);
				try {
					// One slot for the name argument.
					JValue* __args = stackalloc JValue [1];
					__args [0] = new JValue (native_name);
					// The returned reference passes to the wrapper before the finally runs, so
					// both the result and the argument reference are accounted for.
					global::Com.Vungle.Warren.Network.VungleApiClient.WrapperFramework __ret = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Network.VungleApiClient.WrapperFramework> (JNIEnv.CallStaticObjectMethod  (class_ref, id_valueOf_Ljava_lang_String_, __args), JniHandleOwnership.TransferLocalRef);
					return __ret;
				} finally {
					// Runs after the result has been wrapped, and also when valueOf throws.
					JNIEnv.DeleteLocalRef (native_name);
				}
			}

			/// <summary>
			/// Method ID cache for values().
			/// </summary>
			static IntPtr id_values;
			// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.network']/class[@name='VungleApiClient.WrapperFramework']/method[@name='values' and count(parameter)=0]"
			[Register ("values", "()[Lcom/vungle/warren/network/VungleApiClient$WrapperFramework;", "")]
			public static unsafe global::Com.Vungle.Warren.Network.VungleApiClient.WrapperFramework[] Values ()
			{
				if (id_values == IntPtr.Zero)
					id_values = JNIEnv.GetStaticMethodID (class_ref, "values", "()[Lcom/vungle/warren/network/VungleApiClient$WrapperFramework;");
				// GetArray copies the Java array into a new managed array of wrappers, ordered as
				// Java declares the constants, and TransferLocalRef releases the array reference;
				// the cast is needed because GetArray returns a plain Array.
				return (global::Com.Vungle.Warren.Network.VungleApiClient.WrapperFramework[]) JNIEnv.GetArray (JNIEnv.CallStaticObjectMethod  (class_ref, id_values), JniHandleOwnership.TransferLocalRef, typeof (global::Com.Vungle.Warren.Network.VungleApiClient.WrapperFramework));
			}

		}

	}
}
