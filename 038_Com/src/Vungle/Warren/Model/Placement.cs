/*
 * Exposes a Java Placement object to managed code as Placement, which also implements the
 * IMemorable and ICloneable interfaces. Each instance wraps a JNI handle: the constructors create
 * the Java object and attach it, and the public members look up their Java method IDs lazily,
 * cache them in static fields and call them through JNIEnv. Calls run both ways: managed callers
 * reach Java through the public members, while Java reaches managed overrides through the n_
 * callbacks, which the Get...Handler methods wrap as cached delegates named in each Register
 * attribute. Local references made for string and array arguments are released in finally blocks.
 */
using System;
using Android.Runtime;

namespace Com.Vungle.Warren.Model
{
	// Metadata.xml XPath class reference: path="/api/package[@name='com.vungle.warren.model']/class[@name='Placement']"
	[global::Android.Runtime.Register("com/vungle/warren/model/Placement", DoNotGenerateAcw=true)]
	public class Placement : global::Java.Lang.Object, global::Com.Vungle.Warren.Persistence.IMemorable, global::Java.Lang.ICloneable
	{

		/// <summary>
		/// Cached JNI reference to the Java class, zero until class_ref first runs; FindClass fills
		/// it through the ref argument, so later reads of class_ref reuse it instead of searching
		/// again.
		/// </summary>
		internal new static IntPtr java_class_handle;
		internal new static IntPtr class_ref {
			get {
				return JNIEnv.FindClass ("com/vungle/warren/model/Placement", ref java_class_handle);
			}
		}

		/// <summary>
		/// ThresholdClass and ThresholdType set where Java dispatch stops: the members below call
		/// Java virtually only when the runtime type equals ThresholdType, and otherwise call the
		/// method on ThresholdClass non-virtually.
		/// </summary>
		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		protected override global::System.Type ThresholdType {
			get { return typeof (Placement); }
		}

		/// <summary>
		/// Wraps an existing Java object handle; transfer says whether this wrapper takes over the
		/// reference or leaves it with the caller, as in the GetObject calls below.
		/// </summary>
		protected Placement (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		/// <summary>
		/// Method ID of the byte[] constructor, looked up only on the exact-Placement path below
		/// and reused after that.
		/// </summary>
		static IntPtr id_ctor_arrayB;
		// Metadata.xml XPath constructor reference: path="/api/package[@name='com.vungle.warren.model']/class[@name='Placement']/constructor[@name='Placement' and count(parameter)=1 and parameter[1][@type='byte[]']]"
		[Register (".ctor", "([B)V", "")]
		public unsafe Placement (byte[] array)
			: base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// The base call passes IntPtr.Zero, so a non-zero Handle here means a Java object is
			// already attached; the constructor then leaves it as it is.
			if (Handle != IntPtr.Zero)
				return;

			// Copies the managed bytes into a new Java byte[] local reference, which is the form
			// the JNI constructor call takes.
			IntPtr native_array = JNIEnv.NewArray (array);
			try {
				// One JValue slot per Java parameter, matching the signature ([B)V: one byte array
				// argument and a void return.
				JValue* __args = stackalloc JValue [1];
				__args [0] = new JValue (native_array);
				// A managed subclass is created through its own Java type so the Java object can
				// call back into the subclass's overrides; the exact Placement type uses the
				// cached constructor ID instead.
				if (GetType () != typeof (Placement)) {
					// Creation is split in two: StartCreateInstance allocates the object and
					// SetHandle takes ownership of its local reference, so the wrapper is bound to
					// the handle before FinishCreateInstance runs the Java constructor.
					SetHandle (JNIEnv.StartCreateInstance (GetType (), "([B)V", __args), JniHandleOwnership.TransferLocalRef);
					JNIEnv.FinishCreateInstance (Handle, "([B)V", __args);
					return;
				}
				if (id_ctor_arrayB == IntPtr.Zero)
					id_ctor_arrayB = JNIEnv.GetMethodID (class_ref, "<init>", "([B)V");
				SetHandle (JNIEnv.StartCreateInstance (class_ref, id_ctor_arrayB, __args), JniHandleOwnership.TransferLocalRef);
				JNIEnv.FinishCreateInstance (Handle, class_ref, id_ctor_arrayB, __args);
			} finally {
				// Copies the Java array contents back into array, so any bytes the Java
				// constructor changed are visible to the caller, then frees the local reference;
				// for a null array neither step runs.
				if (array != null) {
					JNIEnv.CopyArray (native_array, array);
					JNIEnv.DeleteLocalRef (native_array);
				}
			}
		}

		/// <summary>
		/// Method ID of the string constructor, cached the same way as id_ctor_arrayB.
		/// </summary>
		static IntPtr id_ctor_Ljava_lang_String_;
		// Metadata.xml XPath constructor reference: path="/api/package[@name='com.vungle.warren.model']/class[@name='Placement']/constructor[@name='Placement' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		[Register (".ctor", "(Ljava/lang/String;)V", "")]
		public unsafe Placement (string identifier)
			: base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			if (Handle != IntPtr.Zero)
				return;

			// Converts identifier to a Java string local reference; the finally block releases it
			// whether construction succeeds or throws.
			IntPtr native_identifier = JNIEnv.NewString (identifier);
			try {
				JValue* __args = stackalloc JValue [1];
				__args [0] = new JValue (native_identifier);
				if (GetType () != typeof (Placement)) {
					SetHandle (JNIEnv.StartCreateInstance (GetType (), "(Ljava/lang/String;)V", __args), JniHandleOwnership.TransferLocalRef);
					JNIEnv.FinishCreateInstance (Handle, "(Ljava/lang/String;)V", __args);
					return;
				}
				if (id_ctor_Ljava_lang_String_ == IntPtr.Zero)
					id_ctor_Ljava_lang_String_ = JNIEnv.GetMethodID (class_ref, "<init>", "(Ljava/lang/String;)V");
				SetHandle (JNIEnv.StartCreateInstance (class_ref, id_ctor_Ljava_lang_String_, __args), JniHandleOwnership.TransferLocalRef);
				JNIEnv.FinishCreateInstance (Handle, class_ref, id_ctor_Ljava_lang_String_, __args);
			} finally {
				JNIEnv.DeleteLocalRef (native_identifier);
			}
		}

		/// <summary>
		/// Delegate for n_GetAdvertisementIDs, built once by the handler below and then kept, so
		/// repeated requests return the same instance.
		/// </summary>
		static Delegate cb_getAdvertisementIDs;
#pragma warning disable 0169
		/// <summary>
		/// Named as the third argument of the Register attribute on AdvertisementIDs; the runtime
		/// calls it to obtain the delegate that Java uses when getAdvertisementIDs runs on a
		/// managed subclass.
		/// </summary>
		static Delegate GetGetAdvertisementIDsHandler ()
		{
			if (cb_getAdvertisementIDs == null)
				cb_getAdvertisementIDs = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetAdvertisementIDs);
			return cb_getAdvertisementIDs;
		}

		/// <summary>
		/// Entry point from Java: finds the managed wrapper for native__this, reads
		/// AdvertisementIDs, which may be overridden, and returns it to Java as a new local
		/// reference to a java.util.List.
		/// </summary>
		static IntPtr n_GetAdvertisementIDs (IntPtr jnienv, IntPtr native__this)
		{
			// DoNotTransfer because the reference belongs to the Java caller and the wrapper must
			// not free it.
			global::Com.Vungle.Warren.Model.Placement __this = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Model.Placement> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return global::Android.Runtime.JavaList<string>.ToLocalJniHandle (__this.AdvertisementIDs);
		}
#pragma warning restore 0169

		/// <summary>
		/// Cached method ID for getAdvertisementIDs; zero means it has not been looked up yet.
		/// </summary>
		static IntPtr id_getAdvertisementIDs;
#pragma warning disable 0169
		public virtual unsafe global::System.Collections.Generic.IList<string> AdvertisementIDs {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.model']/class[@name='Placement']/method[@name='getAdvertisementIDs' and count(parameter)=0]"
			[Register ("getAdvertisementIDs", "()Ljava/util/List;", "GetGetAdvertisementIDsHandler")]
			get {
				if (id_getAdvertisementIDs == IntPtr.Zero)
					id_getAdvertisementIDs = JNIEnv.GetMethodID (class_ref, "getAdvertisementIDs", "()Ljava/util/List;");
				// Exact Placement type: a normal virtual call. Managed subclass: a non-virtual
				// call to the Java implementation, so calling base from an override does not
				// dispatch back into that override. The non-virtual branch looks up its method ID
				// on every call instead of using the cache.
				if (GetType () == ThresholdType)
					return global::Android.Runtime.JavaList<string>.FromJniHandle (JNIEnv.CallObjectMethod (Handle, id_getAdvertisementIDs), JniHandleOwnership.TransferLocalRef);
				else
					return global::Android.Runtime.JavaList<string>.FromJniHandle (JNIEnv.CallNonvirtualObjectMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getAdvertisementIDs", "()Ljava/util/List;")), JniHandleOwnership.TransferLocalRef);
			}
		}
#pragma warning restore 0169

		static Delegate cb_getId;
#pragma warning disable 0169
		/// <summary>
		/// Supplies the cached delegate for n_GetId, named in the Register attribute on Id.
		/// </summary>
		static Delegate GetGetIdHandler ()
		{
			if (cb_getId == null)
				cb_getId = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetId);
			return cb_getId;
		}

		static IntPtr n_GetId (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Vungle.Warren.Model.Placement __this = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Model.Placement> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// Returns the managed Id as a new Java string local reference, which the Java caller
			// then owns.
			return JNIEnv.NewString (__this.Id);
		}
#pragma warning restore 0169

		static IntPtr id_getId;
#pragma warning disable 0169
		public virtual unsafe string Id {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.model']/class[@name='Placement']/method[@name='getId' and count(parameter)=0]"
			[Register ("getId", "()Ljava/lang/String;", "GetGetIdHandler")]
			get {
				if (id_getId == IntPtr.Zero)
					id_getId = JNIEnv.GetMethodID (class_ref, "getId", "()Ljava/lang/String;");
				// Same dispatch rule as AdvertisementIDs; GetString with TransferLocalRef turns
				// the returned java.lang.String into a managed string and frees the local
				// reference.
				if (GetType () == ThresholdType)
					return JNIEnv.GetString (JNIEnv.CallObjectMethod (Handle, id_getId), JniHandleOwnership.TransferLocalRef);
				else
					return JNIEnv.GetString (JNIEnv.CallNonvirtualObjectMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getId", "()Ljava/lang/String;")), JniHandleOwnership.TransferLocalRef);
			}
		}
#pragma warning restore 0169

		static Delegate cb_isAutoCached;
#pragma warning disable 0169
		static Delegate GetIsAutoCachedHandler ()
		{
			if (cb_isAutoCached == null)
				cb_isAutoCached = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, bool>) n_IsAutoCached);
			return cb_isAutoCached;
		}

		/// <summary>
		/// Booleans cross JNI as plain values, so this callback creates and frees no references.
		/// </summary>
		static bool n_IsAutoCached (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Vungle.Warren.Model.Placement __this = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Model.Placement> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return __this.IsAutoCached;
		}
#pragma warning restore 0169

		static IntPtr id_isAutoCached;
#pragma warning disable 0169
		public virtual unsafe bool IsAutoCached {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.model']/class[@name='Placement']/method[@name='isAutoCached' and count(parameter)=0]"
			[Register ("isAutoCached", "()Z", "GetIsAutoCachedHandler")]
			get {
				if (id_isAutoCached == IntPtr.Zero)
					id_isAutoCached = JNIEnv.GetMethodID (class_ref, "isAutoCached", "()Z");
				// The signature ()Z is a boolean return with no parameters, read with
				// CallBooleanMethod.
				if (GetType () == ThresholdType)
					return JNIEnv.CallBooleanMethod (Handle, id_isAutoCached);
				else
					return JNIEnv.CallNonvirtualBooleanMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "isAutoCached", "()Z"));
			}
		}
#pragma warning restore 0169

		static Delegate cb_isIncentivized;
#pragma warning disable 0169
		static Delegate GetIsIncentivizedHandler ()
		{
			if (cb_isIncentivized == null)
				cb_isIncentivized = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, bool>) n_IsIncentivized);
			return cb_isIncentivized;
		}

		static bool n_IsIncentivized (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Vungle.Warren.Model.Placement __this = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Model.Placement> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return __this.IsIncentivized;
		}
#pragma warning restore 0169

		static IntPtr id_isIncentivized;
#pragma warning disable 0169
		public virtual unsafe bool IsIncentivized {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.model']/class[@name='Placement']/method[@name='isIncentivized' and count(parameter)=0]"
			[Register ("isIncentivized", "()Z", "GetIsIncentivizedHandler")]
			get {
				if (id_isIncentivized == IntPtr.Zero)
					id_isIncentivized = JNIEnv.GetMethodID (class_ref, "isIncentivized", "()Z");
				// Same dispatch rule as IsAutoCached, for the Java method isIncentivized.
				if (GetType () == ThresholdType)
					return JNIEnv.CallBooleanMethod (Handle, id_isIncentivized);
				else
					return JNIEnv.CallNonvirtualBooleanMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "isIncentivized", "()Z"));
			}
		}
#pragma warning restore 0169

		static Delegate cb_getWakeupTime;
#pragma warning disable 0169
		static Delegate GetGetWakeupTimeHandler ()
		{
			if (cb_getWakeupTime == null)
				cb_getWakeupTime = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, long>) n_GetWakeupTime);
			return cb_getWakeupTime;
		}

		/// <summary>
		/// Java long (JNI type J) maps to C# long and passes back as a plain value.
		/// </summary>
		static long n_GetWakeupTime (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Vungle.Warren.Model.Placement __this = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Model.Placement> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return __this.WakeupTime;
		}
#pragma warning restore 0169

		static IntPtr id_getWakeupTime;
#pragma warning disable 0169
		public virtual unsafe long WakeupTime {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.model']/class[@name='Placement']/method[@name='getWakeupTime' and count(parameter)=0]"
			[Register ("getWakeupTime", "()J", "GetGetWakeupTimeHandler")]
			get {
				if (id_getWakeupTime == IntPtr.Zero)
					id_getWakeupTime = JNIEnv.GetMethodID (class_ref, "getWakeupTime", "()J");
				// ()J reads a long, so CallLongMethod is used on both branches.
				if (GetType () == ThresholdType)
					return JNIEnv.CallLongMethod (Handle, id_getWakeupTime);
				else
					return JNIEnv.CallNonvirtualLongMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getWakeupTime", "()J"));
			}
		}
#pragma warning restore 0169

		static Delegate cb_addAdvertisementID_Ljava_lang_String_;
#pragma warning disable 0169
		static Delegate GetAddAdvertisementID_Ljava_lang_String_Handler ()
		{
			if (cb_addAdvertisementID_Ljava_lang_String_ == null)
				cb_addAdvertisementID_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_AddAdvertisementID_Ljava_lang_String_);
			return cb_addAdvertisementID_Ljava_lang_String_;
		}

		/// <summary>
		/// Reads the Java string argument without taking ownership, then forwards to
		/// AddAdvertisementID so a managed override runs.
		/// </summary>
		static void n_AddAdvertisementID_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_advertisementID)
		{
			global::Com.Vungle.Warren.Model.Placement __this = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Model.Placement> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			string advertisementID = JNIEnv.GetString (native_advertisementID, JniHandleOwnership.DoNotTransfer);
			__this.AddAdvertisementID (advertisementID);
		}
#pragma warning restore 0169

		static IntPtr id_addAdvertisementID_Ljava_lang_String_;
		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.model']/class[@name='Placement']/method[@name='addAdvertisementID' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		[Register ("addAdvertisementID", "(Ljava/lang/String;)V", "GetAddAdvertisementID_Ljava_lang_String_Handler")]
		public virtual unsafe void AddAdvertisementID (string advertisementID)
		{
			if (id_addAdvertisementID_Ljava_lang_String_ == IntPtr.Zero)
				id_addAdvertisementID_Ljava_lang_String_ = JNIEnv.GetMethodID (class_ref, "addAdvertisementID", "(Ljava/lang/String;)V");
			// The Java string is a local reference owned by this method, so the finally block
			// deletes it after the call, even if the call throws.
			IntPtr native_advertisementID = JNIEnv.NewString (advertisementID);
			try {
				JValue* __args = stackalloc JValue [1];
				__args [0] = new JValue (native_advertisementID);
				if (GetType () == ThresholdType)
					JNIEnv.CallVoidMethod  (Handle, id_addAdvertisementID_Ljava_lang_String_, __args);
				else
					JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "addAdvertisementID", "(Ljava/lang/String;)V"), __args);
			} finally {
				JNIEnv.DeleteLocalRef (native_advertisementID);
			}
		}

		static Delegate cb_copy;
#pragma warning disable 0169
		static Delegate GetCopyHandler ()
		{
			if (cb_copy == null)
				cb_copy = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_Copy);
			return cb_copy;
		}

		static IntPtr n_Copy (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Vungle.Warren.Model.Placement __this = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Model.Placement> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// ToLocalJniHandle gives Java a new local reference to the Java object behind the
			// result of Copy, which the Java caller then owns.
			return JNIEnv.ToLocalJniHandle (__this.Copy ());
		}
#pragma warning restore 0169

		static IntPtr id_copy;
		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.model']/class[@name='Placement']/method[@name='copy' and count(parameter)=0]"
		[Register ("copy", "()Lcom/vungle/warren/model/Placement;", "GetCopyHandler")]
		public virtual unsafe global::Com.Vungle.Warren.Model.Placement Copy ()
		{
			if (id_copy == IntPtr.Zero)
				id_copy = JNIEnv.GetMethodID (class_ref, "copy", "()Lcom/vungle/warren/model/Placement;");
			// GetObject wraps the returned reference with TransferLocalRef, so the new wrapper
			// owns it; the result is whatever the Java copy method returns.
			if (GetType () == ThresholdType)
				return global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Model.Placement> (JNIEnv.CallObjectMethod  (Handle, id_copy), JniHandleOwnership.TransferLocalRef);
			else
				return global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Model.Placement> (JNIEnv.CallNonvirtualObjectMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "copy", "()Lcom/vungle/warren/model/Placement;")), JniHandleOwnership.TransferLocalRef);
		}

		static Delegate cb_equalsIgnoreAdvertisements_Ljava_lang_Object_;
#pragma warning disable 0169
		static Delegate GetEqualsIgnoreAdvertisements_Ljava_lang_Object_Handler ()
		{
			if (cb_equalsIgnoreAdvertisements_Ljava_lang_Object_ == null)
				cb_equalsIgnoreAdvertisements_Ljava_lang_Object_ = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, bool>) n_EqualsIgnoreAdvertisements_Ljava_lang_Object_);
			return cb_equalsIgnoreAdvertisements_Ljava_lang_Object_;
		}

		static bool n_EqualsIgnoreAdvertisements_Ljava_lang_Object_ (IntPtr jnienv, IntPtr native__this, IntPtr native_obj)
		{
			global::Com.Vungle.Warren.Model.Placement __this = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Model.Placement> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// obj can be any Java object, so it is wrapped as Java.Lang.Object rather than as
			// Placement.
			global::Java.Lang.Object obj = global::Java.Lang.Object.GetObject<global::Java.Lang.Object> (native_obj, JniHandleOwnership.DoNotTransfer);
			bool __ret = __this.EqualsIgnoreAdvertisements (obj);
			return __ret;
		}
#pragma warning restore 0169

		static IntPtr id_equalsIgnoreAdvertisements_Ljava_lang_Object_;
		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.model']/class[@name='Placement']/method[@name='equalsIgnoreAdvertisements' and count(parameter)=1 and parameter[1][@type='java.lang.Object']]"
		[Register ("equalsIgnoreAdvertisements", "(Ljava/lang/Object;)Z", "GetEqualsIgnoreAdvertisements_Ljava_lang_Object_Handler")]
		public virtual unsafe bool EqualsIgnoreAdvertisements (global::Java.Lang.Object obj)
		{
			if (id_equalsIgnoreAdvertisements_Ljava_lang_Object_ == IntPtr.Zero)
				id_equalsIgnoreAdvertisements_Ljava_lang_Object_ = JNIEnv.GetMethodID (class_ref, "equalsIgnoreAdvertisements", "(Ljava/lang/Object;)Z");
			// obj is passed by its existing handle, so no local reference is created here and no
			// finally block is needed.
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (obj);
			bool __ret;
			if (GetType () == ThresholdType)
				__ret = JNIEnv.CallBooleanMethod  (Handle, id_equalsIgnoreAdvertisements_Ljava_lang_Object_, __args);
			else
				__ret = JNIEnv.CallNonvirtualBooleanMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "equalsIgnoreAdvertisements", "(Ljava/lang/Object;)Z"), __args);
			return __ret;
		}

		static Delegate cb_removeAdvertisementID_Ljava_lang_String_;
#pragma warning disable 0169
		static Delegate GetRemoveAdvertisementID_Ljava_lang_String_Handler ()
		{
			if (cb_removeAdvertisementID_Ljava_lang_String_ == null)
				cb_removeAdvertisementID_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, bool>) n_RemoveAdvertisementID_Ljava_lang_String_);
			return cb_removeAdvertisementID_Ljava_lang_String_;
		}

		static bool n_RemoveAdvertisementID_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_advertisementID)
		{
			global::Com.Vungle.Warren.Model.Placement __this = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Model.Placement> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			string advertisementID = JNIEnv.GetString (native_advertisementID, JniHandleOwnership.DoNotTransfer);
			// Forwards to RemoveAdvertisementID so a managed override decides the boolean returned
			// to Java.
			bool __ret = __this.RemoveAdvertisementID (advertisementID);
			return __ret;
		}
#pragma warning restore 0169

		static IntPtr id_removeAdvertisementID_Ljava_lang_String_;
		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.model']/class[@name='Placement']/method[@name='removeAdvertisementID' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		[Register ("removeAdvertisementID", "(Ljava/lang/String;)Z", "GetRemoveAdvertisementID_Ljava_lang_String_Handler")]
		public virtual unsafe bool RemoveAdvertisementID (string advertisementID)
		{
			if (id_removeAdvertisementID_Ljava_lang_String_ == IntPtr.Zero)
				id_removeAdvertisementID_Ljava_lang_String_ = JNIEnv.GetMethodID (class_ref, "removeAdvertisementID", "(Ljava/lang/String;)Z");
			IntPtr native_advertisementID = JNIEnv.NewString (advertisementID);
			try {
				JValue* __args = stackalloc JValue [1];
				__args [0] = new JValue (native_advertisementID);
				bool __ret;
				// The boolean result is stored before the finally block frees the string argument,
				// then returned.
				if (GetType () == ThresholdType)
					__ret = JNIEnv.CallBooleanMethod  (Handle, id_removeAdvertisementID_Ljava_lang_String_, __args);
				else
					__ret = JNIEnv.CallNonvirtualBooleanMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "removeAdvertisementID", "(Ljava/lang/String;)Z"), __args);
				return __ret;
			} finally {
				JNIEnv.DeleteLocalRef (native_advertisementID);
			}
		}

		/// <summary>
		/// Restore is static, so it has no callback delegate and its Register attribute names no
		/// handler; a managed subclass cannot override it.
		/// </summary>
		static IntPtr id_restore_IIarrayB;
		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.model']/class[@name='Placement']/method[@name='restore' and count(parameter)=3 and parameter[1][@type='int'] and parameter[2][@type='int'] and parameter[3][@type='byte[]']]"
		[Register ("restore", "(II[B)Lcom/vungle/warren/model/Placement;", "")]
		public static unsafe global::Com.Vungle.Warren.Model.Placement Restore (int oldVersion, int newVersion, byte[] data)
		{
			if (id_restore_IIarrayB == IntPtr.Zero)
				id_restore_IIarrayB = JNIEnv.GetStaticMethodID (class_ref, "restore", "(II[B)Lcom/vungle/warren/model/Placement;");
			// data is copied into a Java byte array; afterwards its contents are copied back into
			// data and the local reference deleted, the same as in the byte[] constructor.
			IntPtr native_data = JNIEnv.NewArray (data);
			try {
				JValue* __args = stackalloc JValue [3];
				// oldVersion and newVersion fill the first two slots as JNI ints, matching the
				// (II[B) part of the signature.
				__args [0] = new JValue (oldVersion);
				__args [1] = new JValue (newVersion);
				__args [2] = new JValue (native_data);
				// The static call returns a Placement reference, wrapped with TransferLocalRef so
				// the managed wrapper owns it.
				global::Com.Vungle.Warren.Model.Placement __ret = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Model.Placement> (JNIEnv.CallStaticObjectMethod  (class_ref, id_restore_IIarrayB, __args), JniHandleOwnership.TransferLocalRef);
				return __ret;
			} finally {
				if (data != null) {
					JNIEnv.CopyArray (native_data, data);
					JNIEnv.DeleteLocalRef (native_data);
				}
			}
		}

		static Delegate cb_snooze_J;
#pragma warning disable 0169
		static Delegate GetSnooze_JHandler ()
		{
			if (cb_snooze_J == null)
				cb_snooze_J = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, long>) n_Snooze_J);
			return cb_snooze_J;
		}

		/// <summary>
		/// Passes the long sleepTime from Java straight to Snooze, so a managed override runs.
		/// </summary>
		static void n_Snooze_J (IntPtr jnienv, IntPtr native__this, long sleepTime)
		{
			global::Com.Vungle.Warren.Model.Placement __this = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Model.Placement> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.Snooze (sleepTime);
		}
#pragma warning restore 0169

		static IntPtr id_snooze_J;
		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.model']/class[@name='Placement']/method[@name='snooze' and count(parameter)=1 and parameter[1][@type='long']]"
		[Register ("snooze", "(J)V", "GetSnooze_JHandler")]
		public virtual unsafe void Snooze (long sleepTime)
		{
			if (id_snooze_J == IntPtr.Zero)
				id_snooze_J = JNIEnv.GetMethodID (class_ref, "snooze", "(J)V");
			// sleepTime goes into one JValue slot as a JNI long value, so no reference is created
			// or freed.
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (sleepTime);
			if (GetType () == ThresholdType)
				JNIEnv.CallVoidMethod  (Handle, id_snooze_J, __args);
			else
				JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "snooze", "(J)V"), __args);
		}

		static Delegate cb_toByteArray;
#pragma warning disable 0169
		static Delegate GetToByteArrayHandler ()
		{
			if (cb_toByteArray == null)
				cb_toByteArray = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_ToByteArray);
			return cb_toByteArray;
		}

		static IntPtr n_ToByteArray (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Vungle.Warren.Model.Placement __this = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Model.Placement> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// NewArray copies the bytes from ToByteArray, which may be overridden, into a Java
			// byte[] local reference returned to the caller.
			return JNIEnv.NewArray (__this.ToByteArray ());
		}
#pragma warning restore 0169

		static IntPtr id_toByteArray;
		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.model']/class[@name='Placement']/method[@name='toByteArray' and count(parameter)=0]"
		[Register ("toByteArray", "()[B", "GetToByteArrayHandler")]
		public virtual unsafe byte[] ToByteArray ()
		{
			if (id_toByteArray == IntPtr.Zero)
				id_toByteArray = JNIEnv.GetMethodID (class_ref, "toByteArray", "()[B");
			// GetArray turns the returned Java byte[] into a managed byte array, and
			// TransferLocalRef frees the Java reference afterwards.
			if (GetType () == ThresholdType)
				return (byte[]) JNIEnv.GetArray (JNIEnv.CallObjectMethod  (Handle, id_toByteArray), JniHandleOwnership.TransferLocalRef, typeof (byte));
			else
				return (byte[]) JNIEnv.GetArray (JNIEnv.CallNonvirtualObjectMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "toByteArray", "()[B")), JniHandleOwnership.TransferLocalRef, typeof (byte));
		}

	}
}
