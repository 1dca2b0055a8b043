/*
 * Wraps a Java storage class so managed code can call its placement, advertisement and persistence
 * methods through JNI, and so Java can call managed overrides back. Each bound member has the same
 * parts: a cached method ID, a public virtual wrapper that turns managed arguments into JNI values
 * and calls Java, a lazily built callback delegate, and a static native entry point for calls
 * coming back from Java. All wrappers share the class handle and the dispatch test on
 * ThresholdType. A managed subclass still reaches the Java implementation through a nonvirtual
 * call. Every JNI local reference a wrapper creates is released in a finally block.
 */
using Android.Runtime;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Com.Vungle.Warren {
	/// <summary>
	/// DoNotGenerateAcw means no Java callable wrapper is generated for this type itself, because
	/// the registered Java class already exists and this type only binds to it.
	/// </summary>
	[Register ("com/vungle/warren/Storage", DoNotGenerateAcw=true)]
	public class Storage : Java.Lang.Object {

		/// <summary>
		/// Registered against the Java field DB_VERSION, but as a C# const its value 1 is compiled
		/// into every caller instead of being read from Java at run time.
		/// </summary>
		[Register ("DB_VERSION")]
		public const int DbVersion = (int) 1;
		/// <summary>
		/// Cached global handle for the Java class; it stays IntPtr.Zero until class_ref first
		/// resolves it.
		/// </summary>
		internal static IntPtr java_class_handle;
		/// <summary>
		/// FindClass gets the ref to the cache field, so the class lookup runs once and later reads
		/// return the stored handle.
		/// </summary>
		internal static IntPtr class_ref {
			get {
				return JNIEnv.FindClass ("com/vungle/warren/Storage", ref java_class_handle);
			}
		}

		/// <summary>
		/// The Java class whose implementation the wrappers call when the instance is a managed
		/// subclass; it is the base for the nonvirtual dispatch in every method below.
		/// </summary>
		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		/// <summary>
		/// Compared with GetType() in every wrapper: equality means the object is exactly this
		/// binding type, so a normal virtual JNI call is enough.
		/// </summary>
		protected override global::System.Type ThresholdType {
			get { return typeof (Storage); }
		}

		/// <summary>
		/// Used by the runtime to wrap an existing Java object; transfer says whether this wrapper
		/// takes over the given reference or leaves it with the caller.
		/// </summary>
		protected Storage (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		/// <summary>
		/// Holds the delegate Java uses to reach a managed override of getValidPlacements; it is
		/// built once and reused.
		/// </summary>
		static Delegate cb_getValidPlacements;
#pragma warning disable 0169
		/// <summary>
		/// Named in the Register attribute on ValidPlacements, so the runtime finds it by that name
		/// when it registers natives for a managed subclass; warning 0169 is disabled around these
		/// members because nothing in C# refers to them.
		/// </summary>
		static Delegate GetGetValidPlacementsHandler ()
		{
			if (cb_getValidPlacements == null)
				cb_getValidPlacements = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetValidPlacements);
			return cb_getValidPlacements;
		}

		/// <summary>
		/// Entry point for Java calling getValidPlacements: it finds the managed peer without
		/// taking ownership of the this reference, reads the virtual property so an override runs,
		/// and returns the collection as a new local JNI reference for Java.
		/// </summary>
		static IntPtr n_GetValidPlacements (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Vungle.Warren.Storage __this = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Storage> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return JavaCollection<string>.ToLocalJniHandle (__this.ValidPlacements);
		}
#pragma warning restore 0169

		/// <summary>
		/// Method ID for the virtual call path, looked up once against class_ref; zero means not
		/// yet looked up.
		/// </summary>
		static IntPtr id_getValidPlacements;
		/// <summary>
		/// Returns a managed collection view over the Java Collection of placement id strings.
		/// </summary>
		public virtual unsafe global::System.Collections.Generic.ICollection<string> ValidPlacements {
			[global::Android.Runtime.Register ("getValidPlacements", "()Ljava/util/Collection;", "GetGetValidPlacementsHandler")]
			get {
				if (id_getValidPlacements == IntPtr.Zero)
					id_getValidPlacements = JNIEnv.GetMethodID (class_ref, "getValidPlacements", "()Ljava/util/Collection;");
				// Only an exact Storage instance uses the cached ID. A subclass gets a fresh ID
				// from ThresholdClass on each call and a nonvirtual call, which runs the Java body
				// instead of sending the call back into its own managed override.
				if (GetType () == ThresholdType)
					return JavaCollection<string>.FromJniHandle (JNIEnv.CallObjectMethod  (Handle, id_getValidPlacements), JniHandleOwnership.TransferLocalRef);
				else
					return JavaCollection<string>.FromJniHandle (JNIEnv.CallNonvirtualObjectMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getValidPlacements", "()Ljava/util/Collection;")), JniHandleOwnership.TransferLocalRef);
			}
		}

		/// <summary>
		/// Cached delegate for Java calls to addAdvertisementToPlacement that must reach a managed
		/// override.
		/// </summary>
		static Delegate cb_addAdvertisementToPlacement_Ljava_lang_String_Ljava_lang_String_;
#pragma warning disable 0169
		static Delegate GetAddAdvertisementToPlacement_Ljava_lang_String_Ljava_lang_String_Handler ()
		{
			if (cb_addAdvertisementToPlacement_Ljava_lang_String_Ljava_lang_String_ == null)
				cb_addAdvertisementToPlacement_Ljava_lang_String_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr, IntPtr>) n_AddAdvertisementToPlacement_Ljava_lang_String_Ljava_lang_String_);
			return cb_addAdvertisementToPlacement_Ljava_lang_String_Ljava_lang_String_;
		}

		/// <summary>
		/// Both Java strings are copied into managed strings with DoNotTransfer, because the local
		/// references belong to the Java caller and must not be freed here.
		/// </summary>
		static void n_AddAdvertisementToPlacement_Ljava_lang_String_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_plId, IntPtr native_advId)
		{
			global::Com.Vungle.Warren.Storage __this = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Storage> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			string plId = JNIEnv.GetString (native_plId, JniHandleOwnership.DoNotTransfer);
			string advId = JNIEnv.GetString (native_advId, JniHandleOwnership.DoNotTransfer);
			__this.AddAdvertisementToPlacement (plId, advId);
		}
#pragma warning restore 0169

		static IntPtr id_addAdvertisementToPlacement_Ljava_lang_String_Ljava_lang_String_;
		/// <summary>
		/// Forwards the placement id and advertisement id to the Java method of the same name, in
		/// that argument order.
		/// </summary>
		[global::Android.Runtime.Register ("addAdvertisementToPlacement", "(Ljava/lang/String;Ljava/lang/String;)V", "GetAddAdvertisementToPlacement_Ljava_lang_String_Ljava_lang_String_Handler")]
		public virtual unsafe void AddAdvertisementToPlacement (string plId, string advId)
		{
			if (id_addAdvertisementToPlacement_Ljava_lang_String_Ljava_lang_String_ == IntPtr.Zero)
				id_addAdvertisementToPlacement_Ljava_lang_String_Ljava_lang_String_ = JNIEnv.GetMethodID (class_ref, "addAdvertisementToPlacement", "(Ljava/lang/String;Ljava/lang/String;)V");
			// Each NewString makes a JNI local reference; both are created before the try, so the
			// finally frees them even if the Java call throws.
			IntPtr native_plId = JNIEnv.NewString (plId);
			IntPtr native_advId = JNIEnv.NewString (advId);
			try {
				// Stack buffer holding exactly two JValue slots, one per Java parameter, in
				// declaration order.
				JValue* __args = stackalloc JValue [2];
				__args [0] = new JValue (native_plId);
				__args [1] = new JValue (native_advId);
				// Same dispatch rule as ValidPlacements: for a subclass such as a managed type
				// derived from Storage, the nonvirtual branch is taken and the method ID is looked
				// up again on ThresholdClass.
				if (GetType () == ThresholdType)
					JNIEnv.CallVoidMethod  (Handle, id_addAdvertisementToPlacement_Ljava_lang_String_Ljava_lang_String_, __args);
				else
					JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "addAdvertisementToPlacement", "(Ljava/lang/String;Ljava/lang/String;)V"), __args);
			} finally {
				// Freeing local references here keeps repeated calls from filling the JNI local
				// reference table.
				JNIEnv.DeleteLocalRef (native_plId);
				JNIEnv.DeleteLocalRef (native_advId);
			}
		}

		/// <summary>
		/// Cached delegate for Java calls to clearAllData that must reach a managed override.
		/// </summary>
		static Delegate cb_clearAllData;
#pragma warning disable 0169
		static Delegate GetClearAllDataHandler ()
		{
			if (cb_clearAllData == null)
				cb_clearAllData = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_ClearAllData);
			return cb_clearAllData;
		}

		/// <summary>
		/// Takes no arguments, so it only resolves the managed peer and calls the virtual method.
		/// </summary>
		static void n_ClearAllData (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Vungle.Warren.Storage __this = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Storage> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.ClearAllData ();
		}
#pragma warning restore 0169

		static IntPtr id_clearAllData;
		/// <summary>
		/// Forwards to Java clearAllData with no arguments; nothing is allocated, so no finally
		/// block is needed.
		/// </summary>
		[global::Android.Runtime.Register ("clearAllData", "()V", "GetClearAllDataHandler")]
		public virtual unsafe void ClearAllData ()
		{
			if (id_clearAllData == IntPtr.Zero)
				id_clearAllData = JNIEnv.GetMethodID (class_ref, "clearAllData", "()V");
			if (GetType () == ThresholdType)
				JNIEnv.CallVoidMethod  (Handle, id_clearAllData);
			else
				JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "clearAllData", "()V"));
		}

		/// <summary>
		/// Cached delegate for Java calls to delete that must reach a managed override.
		/// </summary>
		static Delegate cb_delete_Lcom_vungle_warren_persistence_Memorable_;
#pragma warning disable 0169
		static Delegate GetDelete_Lcom_vungle_warren_persistence_Memorable_Handler ()
		{
			if (cb_delete_Lcom_vungle_warren_persistence_Memorable_ == null)
				cb_delete_Lcom_vungle_warren_persistence_Memorable_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_Delete_Lcom_vungle_warren_persistence_Memorable_);
			return cb_delete_Lcom_vungle_warren_persistence_Memorable_;
		}

		static void n_Delete_Lcom_vungle_warren_persistence_Memorable_ (IntPtr jnienv, IntPtr native__this, IntPtr native_memorable)
		{
			global::Com.Vungle.Warren.Storage __this = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Storage> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// The argument is wrapped as the managed IMemorable interface without taking ownership
			// of the Java reference.
			global::Com.Vungle.Warren.Persistence.IMemorable memorable = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Persistence.IMemorable> (native_memorable, JniHandleOwnership.DoNotTransfer);
			__this.Delete (memorable);
		}
#pragma warning restore 0169

		static IntPtr id_delete_Lcom_vungle_warren_persistence_Memorable_;
		/// <summary>
		/// Passes the object to Java delete; the JValue carries the object's existing handle, so no
		/// new local reference is made and none needs freeing.
		/// </summary>
		[global::Android.Runtime.Register ("delete", "(Lcom/vungle/warren/persistence/Memorable;)V", "GetDelete_Lcom_vungle_warren_persistence_Memorable_Handler")]
		public virtual unsafe void Delete (global::Com.Vungle.Warren.Persistence.IMemorable memorable)
		{
			if (id_delete_Lcom_vungle_warren_persistence_Memorable_ == IntPtr.Zero)
				id_delete_Lcom_vungle_warren_persistence_Memorable_ = JNIEnv.GetMethodID (class_ref, "delete", "(Lcom/vungle/warren/persistence/Memorable;)V");
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (memorable);
			if (GetType () == ThresholdType)
				JNIEnv.CallVoidMethod  (Handle, id_delete_Lcom_vungle_warren_persistence_Memorable_, __args);
			else
				JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "delete", "(Lcom/vungle/warren/persistence/Memorable;)V"), __args);
		}

		/// <summary>
		/// Cached delegate for Java calls to getAdvertisementAssetDirectory that must reach a
		/// managed override.
		/// </summary>
		static Delegate cb_getAdvertisementAssetDirectory_Ljava_lang_String_;
#pragma warning disable 0169
		static Delegate GetGetAdvertisementAssetDirectory_Ljava_lang_String_Handler ()
		{
			if (cb_getAdvertisementAssetDirectory_Ljava_lang_String_ == null)
				cb_getAdvertisementAssetDirectory_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, IntPtr>) n_GetAdvertisementAssetDirectory_Ljava_lang_String_);
			return cb_getAdvertisementAssetDirectory_Ljava_lang_String_;
		}

		/// <summary>
		/// Calls the managed method and turns the returned File back into a local JNI reference for
		/// the Java caller.
		/// </summary>
		static IntPtr n_GetAdvertisementAssetDirectory_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_id)
		{
			global::Com.Vungle.Warren.Storage __this = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Storage> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			string id = JNIEnv.GetString (native_id, JniHandleOwnership.DoNotTransfer);
			IntPtr __ret = JNIEnv.ToLocalJniHandle (__this.GetAdvertisementAssetDirectory (id));
			return __ret;
		}
#pragma warning restore 0169

		static IntPtr id_getAdvertisementAssetDirectory_Ljava_lang_String_;
		/// <summary>
		/// Returns the Java File that the Java method gives for the advertisement id.
		/// </summary>
		[global::Android.Runtime.Register ("getAdvertisementAssetDirectory", "(Ljava/lang/String;)Ljava/io/File;", "GetGetAdvertisementAssetDirectory_Ljava_lang_String_Handler")]
		public virtual unsafe global::Java.IO.File GetAdvertisementAssetDirectory (string id)
		{
			if (id_getAdvertisementAssetDirectory_Ljava_lang_String_ == IntPtr.Zero)
				id_getAdvertisementAssetDirectory_Ljava_lang_String_ = JNIEnv.GetMethodID (class_ref, "getAdvertisementAssetDirectory", "(Ljava/lang/String;)Ljava/io/File;");
			// The id string's local reference is freed in the finally block after the result has
			// been wrapped.
			IntPtr native_id = JNIEnv.NewString (id);
			try {
				JValue* __args = stackalloc JValue [1];
				__args [0] = new JValue (native_id);
				global::Java.IO.File __ret;
				// The returned File reference is wrapped with TransferLocalRef, so the managed
				// File takes it over.
				if (GetType () == ThresholdType)
					__ret = global::Java.Lang.Object.GetObject<global::Java.IO.File> (JNIEnv.CallObjectMethod  (Handle, id_getAdvertisementAssetDirectory_Ljava_lang_String_, __args), JniHandleOwnership.TransferLocalRef);
				else
					__ret = global::Java.Lang.Object.GetObject<global::Java.IO.File> (JNIEnv.CallNonvirtualObjectMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getAdvertisementAssetDirectory", "(Ljava/lang/String;)Ljava/io/File;"), __args), JniHandleOwnership.TransferLocalRef);
				return __ret;
			} finally {
				JNIEnv.DeleteLocalRef (native_id);
			}
		}

		/// <summary>
		/// Cached delegate for Java calls to init that must reach a managed override.
		/// </summary>
		static Delegate cb_init_I;
#pragma warning disable 0169
		static Delegate GetInit_IHandler ()
		{
			if (cb_init_I == null)
				cb_init_I = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, int>) n_Init_I);
			return cb_init_I;
		}

		/// <summary>
		/// The int arrives as a plain value, so only the this reference needs converting.
		/// </summary>
		static void n_Init_I (IntPtr jnienv, IntPtr native__this, int version)
		{
			global::Com.Vungle.Warren.Storage __this = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Storage> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.Init (version);
		}
#pragma warning restore 0169

		static IntPtr id_init_I;
		/// <summary>
		/// Forwards the int version to Java init as a JValue; no reference is created, so there is
		/// no cleanup.
		/// </summary>
		[global::Android.Runtime.Register ("init", "(I)V", "GetInit_IHandler")]
		public virtual unsafe void Init (int version)
		{
			if (id_init_I == IntPtr.Zero)
				id_init_I = JNIEnv.GetMethodID (class_ref, "init", "(I)V");
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (version);
			if (GetType () == ThresholdType)
				JNIEnv.CallVoidMethod  (Handle, id_init_I, __args);
			else
				JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "init", "(I)V"), __args);
		}

		/// <summary>
		/// Cached delegate for Java calls to load that must reach a managed override.
		/// </summary>
		static Delegate cb_load_Ljava_lang_String_Ljava_lang_Class_;
#pragma warning disable 0169
		static Delegate GetLoad_Ljava_lang_String_Ljava_lang_Class_Handler ()
		{
			if (cb_load_Ljava_lang_String_Ljava_lang_Class_ == null)
				cb_load_Ljava_lang_String_Ljava_lang_Class_ = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, IntPtr, IntPtr>) n_Load_Ljava_lang_String_Ljava_lang_Class_);
			return cb_load_Ljava_lang_String_Ljava_lang_Class_;
		}

		static IntPtr n_Load_Ljava_lang_String_Ljava_lang_Class_ (IntPtr jnienv, IntPtr native__this, IntPtr native_id, IntPtr native_clazz)
		{
			global::Com.Vungle.Warren.Storage __this = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Storage> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			string id = JNIEnv.GetString (native_id, JniHandleOwnership.DoNotTransfer);
			// The Class argument is wrapped without ownership so its type can be passed on to the
			// managed Load.
			global::Java.Lang.Class clazz = global::Java.Lang.Object.GetObject<global::Java.Lang.Class> (native_clazz, JniHandleOwnership.DoNotTransfer);
			IntPtr __ret = JNIEnv.ToLocalJniHandle (__this.Load (id, clazz));
			return __ret;
		}
#pragma warning restore 0169

		static IntPtr id_load_Ljava_lang_String_Ljava_lang_Class_;
		/// <summary>
		/// Java declares load generic, but the type parameter is erased here, so the result comes
		/// back as a plain Java.Lang.Object and the caller must cast it to the type named by clazz.
		/// </summary>
		[global::Android.Runtime.Register ("load", "(Ljava/lang/String;Ljava/lang/Class;)Lcom/vungle/warren/persistence/Memorable;", "GetLoad_Ljava_lang_String_Ljava_lang_Class_Handler")]
		[global::Java.Interop.JavaTypeParameters (new string [] {"T extends com.vungle.warren.persistence.Memorable"})]
		public virtual unsafe global::Java.Lang.Object Load (string id, global::Java.Lang.Class clazz)
		{
			if (id_load_Ljava_lang_String_Ljava_lang_Class_ == IntPtr.Zero)
				id_load_Ljava_lang_String_Ljava_lang_Class_ = JNIEnv.GetMethodID (class_ref, "load", "(Ljava/lang/String;Ljava/lang/Class;)Lcom/vungle/warren/persistence/Memorable;");
			// Only the id needs a new local reference; clazz is passed through its existing handle
			// in the second slot.
			IntPtr native_id = JNIEnv.NewString (id);
			try {
				JValue* __args = stackalloc JValue [2];
				__args [0] = new JValue (native_id);
				__args [1] = new JValue (clazz);
				global::Java.Lang.Object __ret;
				// Either branch wraps the result with TransferLocalRef before the finally deletes
				// the id reference, so the result stays valid after cleanup.
				if (GetType () == ThresholdType)
					__ret = global::Java.Lang.Object.GetObject<global::Java.Lang.Object> (JNIEnv.CallObjectMethod  (Handle, id_load_Ljava_lang_String_Ljava_lang_Class_, __args), JniHandleOwnership.TransferLocalRef);
				else
					__ret = global::Java.Lang.Object.GetObject<global::Java.Lang.Object> (JNIEnv.CallNonvirtualObjectMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "load", "(Ljava/lang/String;Ljava/lang/Class;)Lcom/vungle/warren/persistence/Memorable;"), __args), JniHandleOwnership.TransferLocalRef);
				return __ret;
			} finally {
				JNIEnv.DeleteLocalRef (native_id);
			}
		}

		/// <summary>
		/// Cached delegate for Java calls to loadAll that must reach a managed override.
		/// </summary>
		static Delegate cb_loadAll_Ljava_lang_Class_;
#pragma warning disable 0169
		static Delegate GetLoadAll_Ljava_lang_Class_Handler ()
		{
			if (cb_loadAll_Ljava_lang_Class_ == null)
				cb_loadAll_Ljava_lang_Class_ = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, IntPtr>) n_LoadAll_Ljava_lang_Class_);
			return cb_loadAll_Ljava_lang_Class_;
		}

		static IntPtr n_LoadAll_Ljava_lang_Class_ (IntPtr jnienv, IntPtr native__this, IntPtr native_clazz)
		{
			global::Com.Vungle.Warren.Storage __this = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Storage> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Java.Lang.Class clazz = global::Java.Lang.Object.GetObject<global::Java.Lang.Class> (native_clazz, JniHandleOwnership.DoNotTransfer);
			// JavaList.ToLocalJniHandle turns the managed non-generic list from LoadAll into a
			// Java List reference for the caller.
			IntPtr __ret = JavaList.ToLocalJniHandle (__this.LoadAll (clazz));
			return __ret;
		}
#pragma warning restore 0169

		static IntPtr id_loadAll_Ljava_lang_Class_;
		/// <summary>
		/// Returns every stored object of the given class as a non-generic IList, because the Java
		/// element type is erased.
		/// </summary>
		[global::Android.Runtime.Register ("loadAll", "(Ljava/lang/Class;)Ljava/util/List;", "GetLoadAll_Ljava_lang_Class_Handler")]
		[global::Java.Interop.JavaTypeParameters (new string [] {"T extends com.vungle.warren.persistence.Memorable"})]
		public virtual unsafe global::System.Collections.IList LoadAll (global::Java.Lang.Class clazz)
		{
			if (id_loadAll_Ljava_lang_Class_ == IntPtr.Zero)
				id_loadAll_Ljava_lang_Class_ = JNIEnv.GetMethodID (class_ref, "loadAll", "(Ljava/lang/Class;)Ljava/util/List;");
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (clazz);
			global::System.Collections.IList __ret;
			// The Java List is wrapped in a JavaList, whose elements are read from the Java list.
			if (GetType () == ThresholdType)
				__ret = JavaList.FromJniHandle (JNIEnv.CallObjectMethod  (Handle, id_loadAll_Ljava_lang_Class_, __args), JniHandleOwnership.TransferLocalRef);
			else
				__ret = JavaList.FromJniHandle (JNIEnv.CallNonvirtualObjectMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "loadAll", "(Ljava/lang/Class;)Ljava/util/List;"), __args), JniHandleOwnership.TransferLocalRef);
			return __ret;
		}

		/// <summary>
		/// Cached delegate for Java calls to loadValidPlacements that must reach a managed
		/// override.
		/// </summary>
		static Delegate cb_loadValidPlacements;
#pragma warning disable 0169
		static Delegate GetLoadValidPlacementsHandler ()
		{
			if (cb_loadValidPlacements == null)
				cb_loadValidPlacements = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_LoadValidPlacements);
			return cb_loadValidPlacements;
		}

		static IntPtr n_LoadValidPlacements (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Vungle.Warren.Storage __this = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Storage> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// Converts the managed collection of Placement objects from the override into a Java
			// Collection reference.
			return JavaCollection<global::Com.Vungle.Warren.Model.Placement>.ToLocalJniHandle (__this.LoadValidPlacements ());
		}
#pragma warning restore 0169

		static IntPtr id_loadValidPlacements;
		/// <summary>
		/// Unlike ValidPlacements, which yields id strings, this returns Placement model objects
		/// wrapped in a typed JavaCollection.
		/// </summary>
		[global::Android.Runtime.Register ("loadValidPlacements", "()Ljava/util/Collection;", "GetLoadValidPlacementsHandler")]
		public virtual unsafe global::System.Collections.Generic.ICollection<global::Com.Vungle.Warren.Model.Placement> LoadValidPlacements ()
		{
			if (id_loadValidPlacements == IntPtr.Zero)
				id_loadValidPlacements = JNIEnv.GetMethodID (class_ref, "loadValidPlacements", "()Ljava/util/Collection;");
			if (GetType () == ThresholdType)
				return JavaCollection<global::Com.Vungle.Warren.Model.Placement>.FromJniHandle (JNIEnv.CallObjectMethod  (Handle, id_loadValidPlacements), JniHandleOwnership.TransferLocalRef);
			else
				return JavaCollection<global::Com.Vungle.Warren.Model.Placement>.FromJniHandle (JNIEnv.CallNonvirtualObjectMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "loadValidPlacements", "()Ljava/util/Collection;")), JniHandleOwnership.TransferLocalRef);
		}

		/// <summary>
		/// Cached delegate for Java calls to removeAdvertisementFromPlacement that must reach a
		/// managed override.
		/// </summary>
		static Delegate cb_removeAdvertisementFromPlacement_Ljava_lang_String_Ljava_lang_String_;
#pragma warning disable 0169
		static Delegate GetRemoveAdvertisementFromPlacement_Ljava_lang_String_Ljava_lang_String_Handler ()
		{
			if (cb_removeAdvertisementFromPlacement_Ljava_lang_String_Ljava_lang_String_ == null)
				cb_removeAdvertisementFromPlacement_Ljava_lang_String_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr, IntPtr>) n_RemoveAdvertisementFromPlacement_Ljava_lang_String_Ljava_lang_String_);
			return cb_removeAdvertisementFromPlacement_Ljava_lang_String_Ljava_lang_String_;
		}

		/// <summary>
		/// Mirrors the add callback: placement id first, advertisement id second, both read without
		/// taking ownership.
		/// </summary>
		static void n_RemoveAdvertisementFromPlacement_Ljava_lang_String_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_plId, IntPtr native_advId)
		{
			global::Com.Vungle.Warren.Storage __this = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Storage> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			string plId = JNIEnv.GetString (native_plId, JniHandleOwnership.DoNotTransfer);
			string advId = JNIEnv.GetString (native_advId, JniHandleOwnership.DoNotTransfer);
			__this.RemoveAdvertisementFromPlacement (plId, advId);
		}
#pragma warning restore 0169

		static IntPtr id_removeAdvertisementFromPlacement_Ljava_lang_String_Ljava_lang_String_;
		/// <summary>
		/// Counterpart of AddAdvertisementToPlacement with the same argument order and string
		/// handling.
		/// </summary>
		[global::Android.Runtime.Register ("removeAdvertisementFromPlacement", "(Ljava/lang/String;Ljava/lang/String;)V", "GetRemoveAdvertisementFromPlacement_Ljava_lang_String_Ljava_lang_String_Handler")]
		public virtual unsafe void RemoveAdvertisementFromPlacement (string plId, string advId)
		{
			if (id_removeAdvertisementFromPlacement_Ljava_lang_String_Ljava_lang_String_ == IntPtr.Zero)
				id_removeAdvertisementFromPlacement_Ljava_lang_String_Ljava_lang_String_ = JNIEnv.GetMethodID (class_ref, "removeAdvertisementFromPlacement", "(Ljava/lang/String;Ljava/lang/String;)V");
			// Both strings are made before the try so the finally can free both.
			IntPtr native_plId = JNIEnv.NewString (plId);
			IntPtr native_advId = JNIEnv.NewString (advId);
			try {
				JValue* __args = stackalloc JValue [2];
				__args [0] = new JValue (native_plId);
				__args [1] = new JValue (native_advId);
				if (GetType () == ThresholdType)
					JNIEnv.CallVoidMethod  (Handle, id_removeAdvertisementFromPlacement_Ljava_lang_String_Ljava_lang_String_, __args);
				else
					JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "removeAdvertisementFromPlacement", "(Ljava/lang/String;Ljava/lang/String;)V"), __args);
			} finally {
				JNIEnv.DeleteLocalRef (native_plId);
				JNIEnv.DeleteLocalRef (native_advId);
			}
		}

		/// <summary>
		/// Cached delegate for Java calls to save that must reach a managed override.
		/// </summary>
		static Delegate cb_save_Lcom_vungle_warren_persistence_Memorable_;
#pragma warning disable 0169
		static Delegate GetSave_Lcom_vungle_warren_persistence_Memorable_Handler ()
		{
			if (cb_save_Lcom_vungle_warren_persistence_Memorable_ == null)
				cb_save_Lcom_vungle_warren_persistence_Memorable_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_Save_Lcom_vungle_warren_persistence_Memorable_);
			return cb_save_Lcom_vungle_warren_persistence_Memorable_;
		}

		static void n_Save_Lcom_vungle_warren_persistence_Memorable_ (IntPtr jnienv, IntPtr native__this, IntPtr native_memorable)
		{
			global::Com.Vungle.Warren.Storage __this = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Storage> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Com.Vungle.Warren.Persistence.IMemorable memorable = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Persistence.IMemorable> (native_memorable, JniHandleOwnership.DoNotTransfer);
			// Dispatches through the virtual Save, so a managed override receives the Java object
			// as IMemorable.
			__this.Save (memorable);
		}
#pragma warning restore 0169

		static IntPtr id_save_Lcom_vungle_warren_persistence_Memorable_;
		/// <summary>
		/// Passes the object's existing handle to Java save, the same way Delete does, so there is
		/// no local reference to clean up.
		/// </summary>
		[global::Android.Runtime.Register ("save", "(Lcom/vungle/warren/persistence/Memorable;)V", "GetSave_Lcom_vungle_warren_persistence_Memorable_Handler")]
		public virtual unsafe void Save (global::Com.Vungle.Warren.Persistence.IMemorable memorable)
		{
			if (id_save_Lcom_vungle_warren_persistence_Memorable_ == IntPtr.Zero)
				id_save_Lcom_vungle_warren_persistence_Memorable_ = JNIEnv.GetMethodID (class_ref, "save", "(Lcom/vungle/warren/persistence/Memorable;)V");
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (memorable);
			if (GetType () == ThresholdType)
				JNIEnv.CallVoidMethod  (Handle, id_save_Lcom_vungle_warren_persistence_Memorable_, __args);
			else
				JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "save", "(Lcom/vungle/warren/persistence/Memorable;)V"), __args);
		}

		/// <summary>
		/// Cached delegate for Java calls to setValidPlacements that must reach a managed override.
		/// </summary>
		static Delegate cb_setValidPlacements_Ljava_util_List_;
#pragma warning disable 0169
		static Delegate GetSetValidPlacements_Ljava_util_List_Handler ()
		{
			if (cb_setValidPlacements_Ljava_util_List_ == null)
				cb_setValidPlacements_Ljava_util_List_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_SetValidPlacements_Ljava_util_List_);
			return cb_setValidPlacements_Ljava_util_List_;
		}

		static void n_SetValidPlacements_Ljava_util_List_ (IntPtr jnienv, IntPtr native__this, IntPtr native_placements)
		{
			global::Com.Vungle.Warren.Storage __this = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Storage> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// Wraps the Java List as a typed managed list without taking ownership; the override
			// reads from the Java list the caller still owns.
			global::System.Collections.Generic.IList<global::Com.Vungle.Warren.Model.Placement> placements = JavaList<global::Com.Vungle.Warren.Model.Placement>.FromJniHandle (native_placements, JniHandleOwnership.DoNotTransfer);
			__this.SetValidPlacements (placements);
		}
#pragma warning restore 0169

		static IntPtr id_setValidPlacements_Ljava_util_List_;
		/// <summary>
		/// Hands a list of Placement objects to Java setValidPlacements.
		/// </summary>
		[global::Android.Runtime.Register ("setValidPlacements", "(Ljava/util/List;)V", "GetSetValidPlacements_Ljava_util_List_Handler")]
		public virtual unsafe void SetValidPlacements (global::System.Collections.Generic.IList<global::Com.Vungle.Warren.Model.Placement> placements)
		{
			if (id_setValidPlacements_Ljava_util_List_ == IntPtr.Zero)
				id_setValidPlacements_Ljava_util_List_ = JNIEnv.GetMethodID (class_ref, "setValidPlacements", "(Ljava/util/List;)V");
			// ToLocalJniHandle produces a Java List reference for the managed list; this new local
			// reference is freed in the finally whether or not the call throws.
			IntPtr native_placements = JavaList<global::Com.Vungle.Warren.Model.Placement>.ToLocalJniHandle (placements);
			try {
				JValue* __args = stackalloc JValue [1];
				__args [0] = new JValue (native_placements);
				if (GetType () == ThresholdType)
					JNIEnv.CallVoidMethod  (Handle, id_setValidPlacements_Ljava_util_List_, __args);
				else
					JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "setValidPlacements", "(Ljava/util/List;)V"), __args);
			} finally {
				JNIEnv.DeleteLocalRef (native_placements);
			}
		}

	}
}
