/*
 * Lets managed code call methods on Java objects that implement the Java Persistor and
 * Persistor.Transformation interfaces, and lets Java call back into managed implementations of the
 * same interfaces. Each interface method has two routes. A managed call looks up the Java method
 * ID once per wrapper, marshals the arguments to JNI values and invokes the method on Handle. A
 * Java call lands in a static n_ method, which is reached through a lazily cached delegate; it
 * unwraps the JNI handles and forwards the call to the managed object. Each wrapper holds a global
 * reference to its object's runtime class from construction until Dispose, and every method ID
 * lookup depends on that reference.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Android.Runtime;
using Com.Vungle.Warren.Persistence;
using Java.IO;
using Java.Lang;
using File = Java.IO.File;
using IJavaObject = Android.Runtime.IJavaObject;
using JNIEnv = Android.Runtime.JNIEnv;

namespace Com.Vungle.Warren.Persistence
{
	// Metadata.xml XPath interface reference: path="/api/package[@name='com.vungle.warren.persistence']/interface[@name='Persistor.Transformation']"
	[Register ("com/vungle/warren/persistence/Persistor$Transformation", DoNotGenerateAcw=true)]
	internal class IPersistorTransformationInvoker : Java.Lang.Object, IPersistorTransformation {
		/// <summary>
		/// Resolved once for the type and used only by Validate to check that an incoming handle
		/// really implements Persistor.Transformation.
		/// </summary>
		static IntPtr java_class_ref = JNIEnv.FindClass ("com/vungle/warren/persistence/Persistor$Transformation");
		/// <summary>
		/// Global reference to the runtime class of this particular wrapped object, not the
		/// interface. Method IDs are looked up against it, so it must stay valid for as long as any
		/// call can be made.
		/// </summary>
		IntPtr class_ref;

		/// <summary>
		/// Gives the runtime the class of the wrapped object, which is the class that owns the
		/// method IDs used below.
		/// </summary>
		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		protected override global::System.Type ThresholdType {
			get { return typeof (IPersistorTransformationInvoker); }
		}

		/// <summary>
		/// Returns the managed wrapper for a Java handle, with the transfer argument deciding
		/// whether the wrapper takes ownership of the reference.
		/// </summary>
		public static IPersistorTransformation GetObject (IntPtr handle, JniHandleOwnership transfer)
		{
			return Java.Lang.Object.GetObject<IPersistorTransformation> (handle, transfer);
		}

		/// <summary>
		/// Validate runs inside the base constructor argument, so a handle of the wrong type throws
		/// InvalidCastException before any wrapper state is set up.
		/// </summary>
		static IntPtr Validate (IntPtr handle)
		{
			if (!JNIEnv.IsInstanceOf (handle, java_class_ref))
				throw new InvalidCastException (string.Format ("Unable to convert instance of type '{0}' to type '{1}'.",
						JNIEnv.GetClassNameFromInstance (handle), "com.vungle.warren.persistence.Persistor.Transformation"));
			return handle;
		}

		/// <summary>
		/// The zero check and reset make repeated Dispose calls safe: the global class reference is
		/// deleted at most once, and later calls skip it.
		/// </summary>
		protected override void Dispose (bool disposing)
		{
			if (this.class_ref != IntPtr.Zero)
				JNIEnv.DeleteGlobalRef (this.class_ref);
			this.class_ref = IntPtr.Zero;
			base.Dispose (disposing);
		}

		/// <summary>
		/// GetObjectClass yields a local reference that is only valid in the current JNI frame. It
		/// is promoted to a global reference so later calls can still use it, and the local one is
		/// freed right away so it does not take up a local reference slot.
		/// </summary>
		public IPersistorTransformationInvoker (IntPtr handle, JniHandleOwnership transfer) : base (Validate (handle), transfer)
		{
			IntPtr local_ref = JNIEnv.GetObjectClass (Handle);
			this.class_ref = JNIEnv.NewGlobalRef (local_ref);
			JNIEnv.DeleteLocalRef (local_ref);
		}

		/// <summary>
		/// Cached across all instances. The delegate is created on first request and reused after
		/// that, so Java callbacks for transform always reach the same wrapped
		/// n_Transform_IIarrayB.
		/// </summary>
		static Delegate cb_transform_IIarrayB;
		static Delegate GetTransform_IIarrayBHandler ()
		{
			if (cb_transform_IIarrayB == null)
				cb_transform_IIarrayB = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, int, int, IntPtr, IntPtr>) n_Transform_IIarrayB);
			return cb_transform_IIarrayB;
		}

		/// <summary>
		/// Entry point for Java calling transform on a managed implementation. The arguments are
		/// borrowed with DoNotTransfer, so the Java caller keeps ownership of the object and array
		/// references.
		/// </summary>
		static IntPtr n_Transform_IIarrayB (IntPtr jnienv, IntPtr native__this, int p0, int p1, IntPtr native_p2)
		{
			IPersistorTransformation __this = Java.Lang.Object.GetObject<IPersistorTransformation> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// The Java byte array is copied into a new managed array. Changes the managed
			// implementation makes to that array are not seen by Java until the copy-back below.
			byte[] p2 = (byte[]) JNIEnv.GetArray (native_p2, JniHandleOwnership.DoNotTransfer, typeof (byte));
			IntPtr __ret = JNIEnv.ToLocalJniHandle (__this.Transform (p0, p1, p2));
			// Writes the managed array back into the caller's Java array, so in-place edits made
			// by Transform are visible to Java. A null array skips the copy.
			if (p2 != null)
				JNIEnv.CopyArray (p2, native_p2);
			return __ret;
		}

		/// <summary>
		/// Per-instance cache of the transform method ID, filled on first call. The JNI signature
		/// means two ints plus a byte array, returning an Object.
		/// </summary>
		IntPtr id_transform_IIarrayB;
		public unsafe Java.Lang.Object Transform (int p0, int p1, byte[] p2)
		{
			if (id_transform_IIarrayB == IntPtr.Zero)
				id_transform_IIarrayB = JNIEnv.GetMethodID (class_ref, "transform", "(II[B)Ljava/lang/Object;");
			// Copies the managed bytes into a new Java array, because Java cannot work on managed
			// memory directly.
			IntPtr native_p2 = JNIEnv.NewArray (p2);
			JValue* __args = stackalloc JValue [3];
			__args [0] = new JValue (p0);
			__args [1] = new JValue (p1);
			__args [2] = new JValue (native_p2);
			// TransferLocalRef hands ownership of the returned local reference to the wrapper, so
			// it is not deleted by hand here.
			Java.Lang.Object __ret = Java.Lang.Object.GetObject<Java.Lang.Object> (JNIEnv.CallObjectMethod  (Handle, id_transform_IIarrayB, __args), JniHandleOwnership.TransferLocalRef);
			// Copies any changes Java made to the array back into the caller's p2, then frees the
			// temporary Java array. Freeing it before the copy would leave nothing to read from.
			if (p2 != null) {
				JNIEnv.CopyArray (native_p2, p2);
				JNIEnv.DeleteLocalRef (native_p2);
			}
			return __ret;
		}
	}

	[global::Android.Runtime.Register ("com/vungle/warren/persistence/Persistor", DoNotGenerateAcw=true)]
	internal class IPersistorInvoker : Java.Lang.Object, global::Com.Vungle.Warren.Persistence.IPersistor {
		/// <summary>
		/// Resolved once and used only by Validate to reject handles that do not implement
		/// Persistor.
		/// </summary>
		static IntPtr java_class_ref = JNIEnv.FindClass ("com/vungle/warren/persistence/Persistor");
		/// <summary>
		/// Same role as in the transformation wrapper: a per-object global class reference that
		/// every method ID lookup below depends on.
		/// </summary>
		IntPtr class_ref;

		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		protected override global::System.Type ThresholdType {
			get { return typeof (IPersistorInvoker); }
		}

		public static global::Com.Vungle.Warren.Persistence.IPersistor GetObject (IntPtr handle, JniHandleOwnership transfer)
		{
			return Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Persistence.IPersistor> (handle, transfer);
		}

		/// <summary>
		/// Called in the base constructor argument, so the type check happens before the wrapper
		/// takes ownership of the handle.
		/// </summary>
		static IntPtr Validate (IntPtr handle)
		{
			if (!JNIEnv.IsInstanceOf (handle, java_class_ref))
				throw new InvalidCastException (string.Format ("Unable to convert instance of type '{0}' to type '{1}'.",
						JNIEnv.GetClassNameFromInstance (handle), "com.vungle.warren.persistence.Persistor")); return handle;
		}

		/// <summary>
		/// Frees the global class reference at most once, because the field is zeroed after the
		/// first release.
		/// </summary>
		protected override void Dispose (bool disposing)
		{
			if (this.class_ref != IntPtr.Zero)
				JNIEnv.DeleteGlobalRef (this.class_ref);
			this.class_ref = IntPtr.Zero; base.Dispose (disposing);
		}

		/// <summary>
		/// Promotes the object's class to a global reference so the method ID lookups in later
		/// calls still have a valid class, then frees the temporary local reference.
		/// </summary>
		public IPersistorInvoker (IntPtr handle, JniHandleOwnership transfer) : base (Validate (handle), transfer)
		{
			IntPtr local_ref = JNIEnv.GetObjectClass (Handle);
			this.class_ref = JNIEnv.NewGlobalRef (local_ref);
			JNIEnv.DeleteLocalRef (local_ref);
		}

		static Delegate cb_getStorageDirectory;
		/// <summary>
		/// Each Get...Handler method lazily creates its delegate once and shares it across all
		/// instances. The runtime uses it to route a Java call to the matching static n_ method.
		/// </summary>
		static Delegate GetGetStorageDirectoryHandler ()
		{
			if (cb_getStorageDirectory == null)
				cb_getStorageDirectory = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetStorageDirectory);
			return cb_getStorageDirectory;
		}

		/// <summary>
		/// Java-to-managed path for getStorageDirectory. The File result is turned into a local
		/// reference that the Java caller receives.
		/// </summary>
		static IntPtr n_GetStorageDirectory (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Vungle.Warren.Persistence.IPersistor __this = global::Java.Lang.Object.GetObject<Com.Vungle.Warren.Persistence.IPersistor> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.ToLocalJniHandle (__this.StorageDirectory);
		}

		IntPtr id_getStorageDirectory;
		/// <summary>
		/// Maps to the Java getter getStorageDirectory. Each read is a fresh JNI call rather than a
		/// cached value, so the result tracks what the Java object currently returns.
		/// </summary>
		public global::Java.IO.File StorageDirectory {
			get {
				if (id_getStorageDirectory == IntPtr.Zero)
					id_getStorageDirectory = JNIEnv.GetMethodID (class_ref, "getStorageDirectory", "()Ljava/io/File;");
				// The File local reference is handed to the wrapper with TransferLocalRef. A null
				// Java result gives a null File.
				return global::Java.Lang.Object.GetObject<Java.IO.File> (JNIEnv.CallObjectMethod (Handle, id_getStorageDirectory), JniHandleOwnership.TransferLocalRef);
			}
		}

		static Delegate cb_clearCache;
		static Delegate GetClearCacheHandler ()
		{
			if (cb_clearCache == null)
				cb_clearCache = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_ClearCache);
			return cb_clearCache;
		}

		/// <summary>
		/// Forwards a Java clearCache call to the managed implementation. There is no return value
		/// to marshal.
		/// </summary>
		static void n_ClearCache (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Vungle.Warren.Persistence.IPersistor __this = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Persistence.IPersistor> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.ClearCache ();
		}

		IntPtr id_clearCache;
		/// <summary>
		/// Calls the Java clearCache method, which takes no arguments and returns void, so only the
		/// method ID and Handle are needed.
		/// </summary>
		public void ClearCache ()
		{
			if (id_clearCache == IntPtr.Zero)
				id_clearCache = JNIEnv.GetMethodID (class_ref, "clearCache", "()V");
			JNIEnv.CallVoidMethod  (Handle, id_clearCache);
		}

		static Delegate cb_delete_Lcom_vungle_warren_persistence_Memorable_;
		static Delegate GetDelete_Lcom_vungle_warren_persistence_Memorable_Handler ()
		{
			if (cb_delete_Lcom_vungle_warren_persistence_Memorable_ == null)
				cb_delete_Lcom_vungle_warren_persistence_Memorable_ = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, bool>) n_Delete_Lcom_vungle_warren_persistence_Memorable_);
			return cb_delete_Lcom_vungle_warren_persistence_Memorable_;
		}

		/// <summary>
		/// The Memorable is borrowed with DoNotTransfer, so the managed Delete gets a wrapper but
		/// the Java caller keeps ownership of the reference.
		/// </summary>
		static bool n_Delete_Lcom_vungle_warren_persistence_Memorable_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::Com.Vungle.Warren.Persistence.IPersistor __this = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Persistence.IPersistor> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Com.Vungle.Warren.Persistence.IMemorable p0 = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Persistence.IMemorable> (native_p0, JniHandleOwnership.DoNotTransfer);
			bool __ret = __this.Delete (p0);
			return __ret;
		}

		IntPtr id_delete_Lcom_vungle_warren_persistence_Memorable_;
		/// <summary>
		/// Calls Java delete with the Memorable's existing handle and returns the boolean result.
		/// No temporary JNI reference is created, so nothing is freed afterwards, unlike Find and
		/// FindAll.
		/// </summary>
		public unsafe bool Delete (Com.Vungle.Warren.Persistence.IMemorable p0)
		{
			if (id_delete_Lcom_vungle_warren_persistence_Memorable_ == IntPtr.Zero)
				id_delete_Lcom_vungle_warren_persistence_Memorable_ = JNIEnv.GetMethodID (class_ref, "delete", "(Lcom/vungle/warren/persistence/Memorable;)Z");
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (p0);
			bool __ret = JNIEnv.CallBooleanMethod  (Handle, id_delete_Lcom_vungle_warren_persistence_Memorable_, __args);
			return __ret;
		}

		static Delegate cb_extractAll_Ljava_lang_Class_;
		static Delegate GetExtractAll_Ljava_lang_Class_Handler ()
		{
			if (cb_extractAll_Ljava_lang_Class_ == null)
				cb_extractAll_Ljava_lang_Class_ = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, IntPtr>) n_ExtractAll_Ljava_lang_Class_);
			return cb_extractAll_Ljava_lang_Class_;
		}

		/// <summary>
		/// The managed IList result is converted into a Java list and returned as a local reference
		/// for the Java caller.
		/// </summary>
		static IntPtr n_ExtractAll_Ljava_lang_Class_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::Com.Vungle.Warren.Persistence.IPersistor __this = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Persistence.IPersistor> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Java.Lang.Class p0 = global::Java.Lang.Object.GetObject<global::Java.Lang.Class> (native_p0, JniHandleOwnership.DoNotTransfer);
			IntPtr __ret = JavaList.ToLocalJniHandle (__this.ExtractAll (p0));
			return __ret;
		}

		IntPtr id_extractAll_Ljava_lang_Class_;
		/// <summary>
		/// Java extractAll takes a Class and returns a java.util.List. The returned list reference
		/// is wrapped as an IList, which takes ownership through TransferLocalRef.
		/// </summary>
		public unsafe global::System.Collections.IList ExtractAll (Java.Lang.Class p0)
		{
			if (id_extractAll_Ljava_lang_Class_ == IntPtr.Zero)
				id_extractAll_Ljava_lang_Class_ = JNIEnv.GetMethodID (class_ref, "extractAll", "(Ljava/lang/Class;)Ljava/util/List;");
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (p0);
			global::System.Collections.IList __ret = JavaList.FromJniHandle (JNIEnv.CallObjectMethod (Handle, id_extractAll_Ljava_lang_Class_, __args), JniHandleOwnership.TransferLocalRef);
			return __ret;
		}

		static Delegate cb_extractFrom_Ljava_io_File_Ljava_lang_Class_;
		static Delegate GetExtractFrom_Ljava_io_File_Ljava_lang_Class_Handler ()
		{
			if (cb_extractFrom_Ljava_io_File_Ljava_lang_Class_ == null)
				cb_extractFrom_Ljava_io_File_Ljava_lang_Class_ = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, IntPtr, IntPtr>) n_ExtractFrom_Ljava_io_File_Ljava_lang_Class_);
			return cb_extractFrom_Ljava_io_File_Ljava_lang_Class_;
		}

		/// <summary>
		/// Borrows both the File and the Class from Java. The managed ExtractFrom result goes back
		/// as a local reference, or null if the result is null.
		/// </summary>
		static IntPtr n_ExtractFrom_Ljava_io_File_Ljava_lang_Class_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, IntPtr native_p1)
		{
			global::Com.Vungle.Warren.Persistence.IPersistor __this = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Persistence.IPersistor> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			File p0 = global::Java.Lang.Object.GetObject<File> (native_p0, JniHandleOwnership.DoNotTransfer);
			global::Java.Lang.Class p1 = global::Java.Lang.Object.GetObject<global::Java.Lang.Class> (native_p1, JniHandleOwnership.DoNotTransfer);
			IntPtr __ret = JNIEnv.ToLocalJniHandle (__this.ExtractFrom (p0, p1));
			return __ret;
		}

		IntPtr id_extractFrom_Ljava_io_File_Ljava_lang_Class_;
		/// <summary>
		/// The Java method is declared to return a Memorable, but the result is exposed as a plain
		/// Java.Lang.Object. Callers must cast it themselves.
		/// </summary>
		public unsafe global::Java.Lang.Object ExtractFrom (File p0, Java.Lang.Class p1)
		{
			if (id_extractFrom_Ljava_io_File_Ljava_lang_Class_ == IntPtr.Zero)
				id_extractFrom_Ljava_io_File_Ljava_lang_Class_ = JNIEnv.GetMethodID (class_ref, "extractFrom", "(Ljava/io/File;Ljava/lang/Class;)Lcom/vungle/warren/persistence/Memorable;");
			JValue* __args = stackalloc JValue [2];
			__args [0] = new JValue (p0);
			__args [1] = new JValue (p1);
			global::Java.Lang.Object __ret = global::Java.Lang.Object.GetObject<global::Java.Lang.Object> (JNIEnv.CallObjectMethod (Handle, id_extractFrom_Ljava_io_File_Ljava_lang_Class_, __args), JniHandleOwnership.TransferLocalRef);
			return __ret;
		}

		static Delegate cb_find_Ljava_lang_String_Ljava_lang_Class_;
		static Delegate GetFind_Ljava_lang_String_Ljava_lang_Class_Handler ()
		{
			if (cb_find_Ljava_lang_String_Ljava_lang_Class_ == null)
				cb_find_Ljava_lang_String_Ljava_lang_Class_ = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, IntPtr, IntPtr>) n_Find_Ljava_lang_String_Ljava_lang_Class_);
			return cb_find_Ljava_lang_String_Ljava_lang_Class_;
		}

		/// <summary>
		/// The Java string is copied into a managed string. The Java caller still owns the original
		/// reference.
		/// </summary>
		static IntPtr n_Find_Ljava_lang_String_Ljava_lang_Class_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, IntPtr native_p1)
		{
			global::Com.Vungle.Warren.Persistence.IPersistor __this = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Persistence.IPersistor> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			string p0 = JNIEnv.GetString (native_p0, JniHandleOwnership.DoNotTransfer);
			global::Java.Lang.Class p1 = global::Java.Lang.Object.GetObject<global::Java.Lang.Class> (native_p1, JniHandleOwnership.DoNotTransfer);
			IntPtr __ret = JNIEnv.ToLocalJniHandle (__this.Find (p0, p1));
			return __ret;
		}

		IntPtr id_find_Ljava_lang_String_Ljava_lang_Class_;
		/// <summary>
		/// Java find takes an identifier string and a Class and returns a Memorable, exposed here
		/// as Java.Lang.Object.
		/// </summary>
		public unsafe global::Java.Lang.Object Find (string p0, Java.Lang.Class p1)
		{
			if (id_find_Ljava_lang_String_Ljava_lang_Class_ == IntPtr.Zero)
				id_find_Ljava_lang_String_Ljava_lang_Class_ = JNIEnv.GetMethodID (class_ref, "find", "(Ljava/lang/String;Ljava/lang/Class;)Lcom/vungle/warren/persistence/Memorable;");
			// Creates a temporary Java string for the call. It is deleted only after
			// CallObjectMethod returns, because Java still reads it during the call.
			IntPtr native_p0 = JNIEnv.NewString (p0);
			JValue* __args = stackalloc JValue [2];
			__args [0] = new JValue (native_p0);
			__args [1] = new JValue (p1);
			global::Java.Lang.Object __ret = global::Java.Lang.Object.GetObject<global::Java.Lang.Object> (JNIEnv.CallObjectMethod (Handle, id_find_Ljava_lang_String_Ljava_lang_Class_, __args), JniHandleOwnership.TransferLocalRef);
			JNIEnv.DeleteLocalRef (native_p0);
			return __ret;
		}

		static Delegate cb_findAll_Ljava_util_Set_Ljava_lang_Class_;
		static Delegate GetFindAll_Ljava_util_Set_Ljava_lang_Class_Handler ()
		{
			if (cb_findAll_Ljava_util_Set_Ljava_lang_Class_ == null)
				cb_findAll_Ljava_util_Set_Ljava_lang_Class_ = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, IntPtr, IntPtr>) n_FindAll_Ljava_util_Set_Ljava_lang_Class_);
			return cb_findAll_Ljava_util_Set_Ljava_lang_Class_;
		}

		/// <summary>
		/// The incoming java.util.Set is wrapped as an ICollection of strings without taking
		/// ownership, and the managed list result is converted back into a Java list handle.
		/// </summary>
		static IntPtr n_FindAll_Ljava_util_Set_Ljava_lang_Class_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, IntPtr native_p1)
		{
			global::Com.Vungle.Warren.Persistence.IPersistor __this = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Persistence.IPersistor> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::System.Collections.Generic.ICollection<string> p0 = JavaSet<string>.FromJniHandle (native_p0, JniHandleOwnership.DoNotTransfer);
			global::Java.Lang.Class p1 = global::Java.Lang.Object.GetObject<global::Java.Lang.Class> (native_p1, JniHandleOwnership.DoNotTransfer);
			IntPtr __ret = JavaList.ToLocalJniHandle (__this.FindAll (p0, p1));
			return __ret;
		}

		IntPtr id_findAll_Ljava_util_Set_Ljava_lang_Class_;
		/// <summary>
		/// Java findAll takes a set of identifiers and a Class and returns a java.util.List. For
		/// example, passing two identifiers gives Java a Set of those two strings, and the returned
		/// list is wrapped as an IList.
		/// </summary>
		public unsafe global::System.Collections.IList FindAll (System.Collections.Generic.ICollection<string> p0, Java.Lang.Class p1)
		{
			if (id_findAll_Ljava_util_Set_Ljava_lang_Class_ == IntPtr.Zero)
				id_findAll_Ljava_util_Set_Ljava_lang_Class_ = JNIEnv.GetMethodID (class_ref, "findAll", "(Ljava/util/Set;Ljava/lang/Class;)Ljava/util/List;");
			// The managed collection is copied into a temporary Java Set. It is freed after the
			// call, once Java has finished with it.
			IntPtr native_p0 = JavaSet<string>.ToLocalJniHandle (p0);
			JValue* __args = stackalloc JValue [2];
			__args [0] = new JValue (native_p0);
			__args [1] = new JValue (p1);
			global::System.Collections.IList __ret = JavaList.FromJniHandle (JNIEnv.CallObjectMethod (Handle, id_findAll_Ljava_util_Set_Ljava_lang_Class_, __args), JniHandleOwnership.TransferLocalRef);
			JNIEnv.DeleteLocalRef (native_p0);
			return __ret;
		}

		static Delegate cb_init_ILcom_vungle_warren_persistence_Persistor_MigrationCallback_;
		static Delegate GetInit_ILcom_vungle_warren_persistence_Persistor_MigrationCallback_Handler ()
		{
			if (cb_init_ILcom_vungle_warren_persistence_Persistor_MigrationCallback_ == null)
				cb_init_ILcom_vungle_warren_persistence_Persistor_MigrationCallback_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, int, IntPtr>) n_Init_ILcom_vungle_warren_persistence_Persistor_MigrationCallback_);
			return cb_init_ILcom_vungle_warren_persistence_Persistor_MigrationCallback_;
		}

		/// <summary>
		/// Forwards a Java init call, which carries an int and a MigrationCallback, to the managed
		/// implementation, wrapping the callback without taking ownership.
		/// </summary>
		static void n_Init_ILcom_vungle_warren_persistence_Persistor_MigrationCallback_ (IntPtr jnienv, IntPtr native__this, int p0, IntPtr native_p1)
		{
			global::Com.Vungle.Warren.Persistence.IPersistor __this = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Persistence.IPersistor> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Com.Vungle.Warren.Persistence.IPersistorMigrationCallback p1 = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Persistence.IPersistorMigrationCallback> (native_p1, JniHandleOwnership.DoNotTransfer);
			__this.Init (p0, p1);
		}

		IntPtr id_init_ILcom_vungle_warren_persistence_Persistor_MigrationCallback_;
		/// <summary>
		/// Calls Java init with an int and a MigrationCallback. The callback is passed by its
		/// existing handle, so Java can call it later without any extra reference handling here.
		/// </summary>
		public unsafe void Init (int p0, Com.Vungle.Warren.Persistence.IPersistorMigrationCallback p1)
		{
			if (id_init_ILcom_vungle_warren_persistence_Persistor_MigrationCallback_ == IntPtr.Zero)
				id_init_ILcom_vungle_warren_persistence_Persistor_MigrationCallback_ = JNIEnv.GetMethodID (class_ref, "init", "(ILcom/vungle/warren/persistence/Persistor$MigrationCallback;)V");
			JValue* __args = stackalloc JValue [2];
			__args [0] = new JValue (p0);
			__args [1] = new JValue (p1);
			JNIEnv.CallVoidMethod  (Handle, id_init_ILcom_vungle_warren_persistence_Persistor_MigrationCallback_, __args);
		}

		static Delegate cb_migrateData_IILjava_lang_Class_Lcom_vungle_warren_persistence_Persistor_Transformation_;
		static Delegate GetMigrateData_IILjava_lang_Class_Lcom_vungle_warren_persistence_Persistor_Transformation_Handler ()
		{
			if (cb_migrateData_IILjava_lang_Class_Lcom_vungle_warren_persistence_Persistor_Transformation_ == null)
				cb_migrateData_IILjava_lang_Class_Lcom_vungle_warren_persistence_Persistor_Transformation_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, int, int, IntPtr, IntPtr>) n_MigrateData_IILjava_lang_Class_Lcom_vungle_warren_persistence_Persistor_Transformation_);
			return cb_migrateData_IILjava_lang_Class_Lcom_vungle_warren_persistence_Persistor_Transformation_;
		}

		/// <summary>
		/// Unwraps the Class and Transformation from Java, so a managed MigrateData gets an
		/// IPersistorTransformation it can call through the transformation wrapper.
		/// </summary>
		static void n_MigrateData_IILjava_lang_Class_Lcom_vungle_warren_persistence_Persistor_Transformation_ (IntPtr jnienv, IntPtr native__this, int p0, int p1, IntPtr native_p2, IntPtr native_p3)
		{
			global::Com.Vungle.Warren.Persistence.IPersistor __this = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Persistence.IPersistor> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Java.Lang.Class p2 = global::Java.Lang.Object.GetObject<global::Java.Lang.Class> (native_p2, JniHandleOwnership.DoNotTransfer);
			global::Com.Vungle.Warren.Persistence.IPersistorTransformation p3 = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Persistence.IPersistorTransformation> (native_p3, JniHandleOwnership.DoNotTransfer);
			__this.MigrateData (p0, p1, p2, p3);
		}

		IntPtr id_migrateData_IILjava_lang_Class_Lcom_vungle_warren_persistence_Persistor_Transformation_;
		/// <summary>
		/// Passes two ints, a Class and a Transformation to Java migrateData. The transformation
		/// goes across as a Java object, so Java code can call its transform method with the int,
		/// int and byte array arguments that Transform marshals.
		/// </summary>
		public unsafe void MigrateData (int p0, int p1, Java.Lang.Class p2, Com.Vungle.Warren.Persistence.IPersistorTransformation p3)
		{
			if (id_migrateData_IILjava_lang_Class_Lcom_vungle_warren_persistence_Persistor_Transformation_ == IntPtr.Zero)
				id_migrateData_IILjava_lang_Class_Lcom_vungle_warren_persistence_Persistor_Transformation_ = JNIEnv.GetMethodID (class_ref, "migrateData", "(IILjava/lang/Class;Lcom/vungle/warren/persistence/Persistor$Transformation;)V");
			JValue* __args = stackalloc JValue [4];
			__args [0] = new JValue (p0);
			__args [1] = new JValue (p1);
			__args [2] = new JValue (p2);
			__args [3] = new JValue (p3);
			JNIEnv.CallVoidMethod  (Handle, id_migrateData_IILjava_lang_Class_Lcom_vungle_warren_persistence_Persistor_Transformation_, __args);
		}

		/// <summary>
		/// Java has two methods named save, which differ only in their parameter types. Each
		/// overload has its own delegate, callback and method ID field, so the one-Memorable and
		/// list versions never share a lookup.
		/// </summary>
		static Delegate cb_save_Lcom_vungle_warren_persistence_Memorable_;
		static Delegate GetSave_Lcom_vungle_warren_persistence_Memorable_Handler ()
		{
			if (cb_save_Lcom_vungle_warren_persistence_Memorable_ == null)
				cb_save_Lcom_vungle_warren_persistence_Memorable_ = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, bool>) n_Save_Lcom_vungle_warren_persistence_Memorable_);
			return cb_save_Lcom_vungle_warren_persistence_Memorable_;
		}

		static bool n_Save_Lcom_vungle_warren_persistence_Memorable_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::Com.Vungle.Warren.Persistence.IPersistor __this = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Persistence.IPersistor> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Com.Vungle.Warren.Persistence.IMemorable p0 = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Persistence.IMemorable> (native_p0, JniHandleOwnership.DoNotTransfer);
			bool __ret = __this.Save (p0);
			return __ret;
		}

		IntPtr id_save_Lcom_vungle_warren_persistence_Memorable_;
		/// <summary>
		/// Single-object save. The Memorable's handle is passed as is and the Java boolean comes
		/// back unchanged.
		/// </summary>
		public unsafe bool Save (Com.Vungle.Warren.Persistence.IMemorable p0)
		{
			if (id_save_Lcom_vungle_warren_persistence_Memorable_ == IntPtr.Zero)
				id_save_Lcom_vungle_warren_persistence_Memorable_ = JNIEnv.GetMethodID (class_ref, "save", "(Lcom/vungle/warren/persistence/Memorable;)Z");
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (p0);
			bool __ret = JNIEnv.CallBooleanMethod  (Handle, id_save_Lcom_vungle_warren_persistence_Memorable_, __args);
			return __ret;
		}

		static Delegate cb_save_Ljava_util_List_;
		static Delegate GetSave_Ljava_util_List_Handler ()
		{
			if (cb_save_Ljava_util_List_ == null)
				cb_save_Ljava_util_List_ = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, bool>) n_Save_Ljava_util_List_);
			return cb_save_Ljava_util_List_;
		}

		/// <summary>
		/// Wraps the incoming java.util.List as an IList of IMemorable without taking ownership,
		/// then calls the list overload of Save.
		/// </summary>
		static bool n_Save_Ljava_util_List_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::Com.Vungle.Warren.Persistence.IPersistor __this = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Persistence.IPersistor> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::System.Collections.Generic.IList<global::Com.Vungle.Warren.Persistence.IMemorable> p0 = JavaList<global::Com.Vungle.Warren.Persistence.IMemorable>.FromJniHandle (native_p0, JniHandleOwnership.DoNotTransfer);
			bool __ret = __this.Save (p0);
			return __ret;
		}

		IntPtr id_save_Ljava_util_List_;
		/// <summary>
		/// List save: the signature with java.util.List picks the second Java overload, so it is
		/// not confused with the single-Memorable one.
		/// </summary>
		public unsafe bool Save (System.Collections.Generic.IList<Com.Vungle.Warren.Persistence.IMemorable> p0)
		{
			if (id_save_Ljava_util_List_ == IntPtr.Zero)
				id_save_Ljava_util_List_ = JNIEnv.GetMethodID (class_ref, "save", "(Ljava/util/List;)Z");
			// Copies the managed list into a temporary Java list. That local reference is freed
			// after the call, so the Java side must not keep it beyond save returning.
			IntPtr native_p0 = JavaList<global::Com.Vungle.Warren.Persistence.IMemorable>.ToLocalJniHandle (p0);
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (native_p0);
			bool __ret = JNIEnv.CallBooleanMethod  (Handle, id_save_Ljava_util_List_, __args);
			JNIEnv.DeleteLocalRef (native_p0);
			return __ret;
		}
	}
}
