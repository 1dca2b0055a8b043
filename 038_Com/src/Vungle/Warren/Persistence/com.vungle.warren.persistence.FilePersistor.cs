/*
 * Exposes a Java file-backed persistor to .NET. FilePersistor is built over a storage directory
 * and saves, finds, lists, deletes and migrates Memorable records; the nested Version class is one
 * such record, built from bytes or from a version number, a reason and a timestamp. Each public
 * method and property forwards to its Java counterpart through JNI and caches the method ID in a
 * static field on first use. The exact bound type calls Java virtually, while a managed subclass
 * calls non-virtually on the Java class, so the Java base code runs instead of looping back into
 * the override. Each of these members also has a static n_ handler, built once and cached in a
 * delegate field, through which Java calls reach a managed override. Those handlers wrap incoming
 * references without taking ownership and return results as new local references.
 */
using System;
using Android.Runtime;
using System.Collections.Generic;
using Java.Interop;

namespace Com.Vungle.Warren.Persistence {


	// Metadata.xml XPath class reference: path="/api/package[@name='com.vungle.warren.persistence']/class[@name='FilePersistor']"
	[global::Android.Runtime.Register ("com/vungle/warren/persistence/FilePersistor", DoNotGenerateAcw=true)]
	public partial class FilePersistor : global::Java.Lang.Object, global::Com.Vungle.Warren.Persistence.IPersistor {


		/// <summary>
		/// Filled by FindClass on the first read of class_ref and reused after that; every method
		/// ID in FilePersistor is resolved against it.
		/// </summary>
		internal static IntPtr java_class_handle;
		internal static IntPtr class_ref {
			get {
				return JNIEnv.FindClass ("com/vungle/warren/persistence/FilePersistor", ref java_class_handle);
			}
		}

		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		/// <summary>
		/// Compared with GetType() in each method: when they are equal there is no managed
		/// subclass, and an ordinary virtual JNI call is enough.
		/// </summary>
		protected override global::System.Type ThresholdType {
			get { return typeof (FilePersistor); }
		}

		/// <summary>
		/// Wraps an existing Java FilePersistor; transfer states whether this wrapper takes over
		/// javaReference.
		/// </summary>
		protected FilePersistor (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		/// <summary>
		/// Method ID of the File constructor, looked up once and only when the exact FilePersistor
		/// type is constructed.
		/// </summary>
		static IntPtr id_ctor_Ljava_io_File_;
		// Metadata.xml XPath constructor reference: path="/api/package[@name='com.vungle.warren.persistence']/class[@name='FilePersistor']/constructor[@name='FilePersistor' and count(parameter)=1 and parameter[1][@type='java.io.File']]"
		[Register (".ctor", "(Ljava/io/File;)V", "")]
		public unsafe FilePersistor (global::Java.IO.File filesDir)
			: base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// Non-zero when a Java object already exists for this peer; in that case no new Java
			// instance is made.
			if (Handle != IntPtr.Zero)
				return;

			// A single stack-allocated JValue carries the handle of filesDir; it only has to live
			// through StartCreateInstance and FinishCreateInstance below.
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (filesDir);
			// For a managed subclass, the Java object is created from the subclass's own Java
			// counterpart, found via GetType(), with the same (Ljava/io/File;)V signature, and the
			// cached FilePersistor constructor ID is never touched.
			if (GetType () != typeof (FilePersistor)) {
				SetHandle (
						global::Android.Runtime.JNIEnv.StartCreateInstance (GetType (), "(Ljava/io/File;)V", __args),
						JniHandleOwnership.TransferLocalRef);
				global::Android.Runtime.JNIEnv.FinishCreateInstance (Handle, "(Ljava/io/File;)V", __args);
				return;
			}

			if (id_ctor_Ljava_io_File_ == IntPtr.Zero)
				id_ctor_Ljava_io_File_ = JNIEnv.GetMethodID (class_ref, "<init>", "(Ljava/io/File;)V");
			// Creation happens in two steps: StartCreateInstance allocates the Java object and
			// SetHandle binds it to this wrapper, and only then does FinishCreateInstance run the
			// Java constructor.
			SetHandle (
					global::Android.Runtime.JNIEnv.StartCreateInstance (class_ref, id_ctor_Ljava_io_File_, __args),
					JniHandleOwnership.TransferLocalRef);
			JNIEnv.FinishCreateInstance (Handle, class_ref, id_ctor_Ljava_io_File_, __args);
		}


#pragma warning disable 0169
		/// <summary>
		/// Delegate for the Java-to-managed getStorageDirectory callback; the Register attribute on
		/// the getter names GetGetStorageDirectoryHandler, which builds and caches it.
		/// </summary>
		static Delegate cb_getStorageDirectory;
		static IntPtr id_getStorageDirectory;
#pragma warning restore 0169

		static Delegate GetGetStorageDirectoryHandler ()
		{
			if (cb_getStorageDirectory == null)
				cb_getStorageDirectory = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetStorageDirectory);
			return cb_getStorageDirectory;
		}

		/// <summary>
		/// Runs when Java calls getStorageDirectory on an object whose managed type overrides
		/// StorageDirectory; the File goes back as a new local reference that the Java caller owns.
		/// </summary>
		static IntPtr n_GetStorageDirectory (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Vungle.Warren.Persistence.FilePersistor __this = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Persistence.FilePersistor> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.ToLocalJniHandle (__this.StorageDirectory);
		}

		/// <summary>
		/// Only a getter exists, mapped to Java getStorageDirectory, and TransferLocalRef makes the
		/// returned File wrapper own the reference it receives.
		/// </summary>
		public virtual unsafe global::Java.IO.File StorageDirectory {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.persistence']/class[@name='FilePersistor']/method[@name='getStorageDirectory' and count(parameter)=0]"
			[Register ("getStorageDirectory", "()Ljava/io/File;", "GetGetStorageDirectoryHandler")]
			get {
				if (id_getStorageDirectory == IntPtr.Zero)
					id_getStorageDirectory = JNIEnv.GetMethodID (class_ref, "getStorageDirectory", "()Ljava/io/File;");
				// The exact type uses an ordinary virtual call through the cached ID. A managed
				// subclass calls non-virtually on ThresholdClass so the Java getStorageDirectory
				// runs; a virtual call would dispatch back into the managed override and loop.
				// That branch looks up its method ID on every call rather than caching it.
				if (GetType () == ThresholdType)
					return global::Java.Lang.Object.GetObject<global::Java.IO.File> (JNIEnv.CallObjectMethod (Handle, id_getStorageDirectory), JniHandleOwnership.TransferLocalRef);
				else
					return global::Java.Lang.Object.GetObject<global::Java.IO.File> (JNIEnv.CallNonvirtualObjectMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getStorageDirectory", "()Ljava/io/File;")), JniHandleOwnership.TransferLocalRef);
			}
		}

#pragma warning disable 0169
		static Delegate cb_clearCache;
		static IntPtr id_clearCache;
#pragma warning restore 0169

		static Delegate GetClearCacheHandler ()
		{
			if (cb_clearCache == null)
				cb_clearCache = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_ClearCache);
			return cb_clearCache;
		}

		/// <summary>
		/// Java-side entry for clearCache on a managed override; nothing is returned to Java.
		/// </summary>
		static void n_ClearCache (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Vungle.Warren.Persistence.FilePersistor __this = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Persistence.FilePersistor> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.ClearCache ();
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.persistence']/class[@name='FilePersistor']/method[@name='clearCache' and count(parameter)=0]"
		[Register ("clearCache", "()V", "GetClearCacheHandler")]
		public virtual unsafe void ClearCache ()
		{
			// Same virtual and non-virtual split as StorageDirectory; the Java method returns
			// void, so there is no result to wrap.
			if (id_clearCache == IntPtr.Zero)
				id_clearCache = JNIEnv.GetMethodID (class_ref, "clearCache", "()V");
			if (GetType () == ThresholdType)
				JNIEnv.CallVoidMethod  (Handle, id_clearCache);
			else
				JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "clearCache", "()V"));
		}

#pragma warning disable 0169
		static Delegate cb_delete_Lcom_vungle_warren_persistence_Memorable_;
		static IntPtr id_delete_Lcom_vungle_warren_persistence_Memorable_;
#pragma warning restore 0169

		static Delegate GetDelete_Lcom_vungle_warren_persistence_Memorable_Handler ()
		{
			if (cb_delete_Lcom_vungle_warren_persistence_Memorable_ == null)
				cb_delete_Lcom_vungle_warren_persistence_Memorable_ = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, bool>) n_Delete_Lcom_vungle_warren_persistence_Memorable_);
			return cb_delete_Lcom_vungle_warren_persistence_Memorable_;
		}

		/// <summary>
		/// The persistor and the Memorable argument are both looked up with DoNotTransfer because
		/// their references belong to the calling Java frame; the bool result goes back to Java
		/// unchanged.
		/// </summary>
		static bool n_Delete_Lcom_vungle_warren_persistence_Memorable_ (IntPtr jnienv, IntPtr native__this, IntPtr native_m)
		{
			global::Com.Vungle.Warren.Persistence.FilePersistor __this = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Persistence.FilePersistor> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Com.Vungle.Warren.Persistence.IMemorable m = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Persistence.IMemorable> (native_m, JniHandleOwnership.DoNotTransfer);
			bool __ret = __this.Delete (m);
			return __ret;
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.persistence']/class[@name='FilePersistor']/method[@name='delete' and count(parameter)=1 and parameter[1][@type='com.vungle.warren.persistence.Memorable']]"
		[Register ("delete", "(Lcom/vungle/warren/persistence/Memorable;)Z", "GetDelete_Lcom_vungle_warren_persistence_Memorable_Handler")]
		public virtual unsafe bool Delete (global::Com.Vungle.Warren.Persistence.IMemorable m)
		{
			if (id_delete_Lcom_vungle_warren_persistence_Memorable_ == IntPtr.Zero)
				id_delete_Lcom_vungle_warren_persistence_Memorable_ = JNIEnv.GetMethodID (class_ref, "delete", "(Lcom/vungle/warren/persistence/Memorable;)Z");
			// JValue(m) carries the existing handle of m, so no reference is created or deleted
			// for it, unlike the string and collection arguments elsewhere in this class.
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (m);
			bool __ret;
			if (GetType () == ThresholdType)
				__ret = JNIEnv.CallBooleanMethod  (Handle, id_delete_Lcom_vungle_warren_persistence_Memorable_, __args);
			else
				__ret = JNIEnv.CallNonvirtualBooleanMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "delete", "(Lcom/vungle/warren/persistence/Memorable;)Z"), __args);
			return __ret;
		}

#pragma warning disable 0169
		static Delegate cb_extractAll_Ljava_lang_Class_;
		static IntPtr id_extractAll_Ljava_lang_Class_;
#pragma warning restore 0169

		static Delegate GetExtractAll_Ljava_lang_Class_Handler ()
		{
			if (cb_extractAll_Ljava_lang_Class_ == null)
				cb_extractAll_Ljava_lang_Class_ = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, IntPtr>) n_ExtractAll_Ljava_lang_Class_);
			return cb_extractAll_Ljava_lang_Class_;
		}

		/// <summary>
		/// Java calls this for an overridden ExtractAll: the Class argument is wrapped without
		/// ownership, and the managed IList result becomes a Java list returned as a local
		/// reference.
		/// </summary>
		static IntPtr n_ExtractAll_Ljava_lang_Class_ (IntPtr jnienv, IntPtr native__this, IntPtr native_clazz)
		{
			global::Com.Vungle.Warren.Persistence.FilePersistor __this = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Persistence.FilePersistor> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Java.Lang.Class clazz = global::Java.Lang.Object.GetObject<global::Java.Lang.Class> (native_clazz, JniHandleOwnership.DoNotTransfer);
			IntPtr __ret = JavaList.ToLocalJniHandle (__this.ExtractAll (clazz));
			return __ret;
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.persistence']/class[@name='FilePersistor']/method[@name='extractAll' and count(parameter)=1 and parameter[1][@type='java.lang.Class&lt;T&gt;']]"
		[global::Java.Interop.JavaTypeParameters (new string [] {"T extends com.vungle.warren.persistence.Memorable"})]
		[Register ("extractAll", "(Ljava/lang/Class;)Ljava/util/List;", "GetExtractAll_Ljava_lang_Class_Handler")]
		public virtual unsafe global::System.Collections.IList ExtractAll (global::Java.Lang.Class clazz)
		{
			// Because T is erased, clazz is the only type information the Java extractAll
			// receives.
			if (id_extractAll_Ljava_lang_Class_ == IntPtr.Zero)
				id_extractAll_Ljava_lang_Class_ = JNIEnv.GetMethodID (class_ref, "extractAll", "(Ljava/lang/Class;)Ljava/util/List;");
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (clazz);
			global::System.Collections.IList __ret;
			// JavaList.FromJniHandle wraps the returned Java list and takes over its local
			// reference; the elements stay Java objects that callers convert to the concrete
			// Memorable type.
			if (GetType () == ThresholdType)
				__ret = JavaList.FromJniHandle (JNIEnv.CallObjectMethod  (Handle, id_extractAll_Ljava_lang_Class_, __args), JniHandleOwnership.TransferLocalRef);
			else
				__ret = JavaList.FromJniHandle (JNIEnv.CallNonvirtualObjectMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "extractAll", "(Ljava/lang/Class;)Ljava/util/List;"), __args), JniHandleOwnership.TransferLocalRef);
			return __ret;
		}

#pragma warning disable 0169
		static Delegate cb_extractFrom_Ljava_io_File_Ljava_lang_Class_;
		static IntPtr id_extractFrom_Ljava_io_File_Ljava_lang_Class_;
#pragma warning restore 0169

		static Delegate GetExtractFrom_Ljava_io_File_Ljava_lang_Class_Handler ()
		{
			if (cb_extractFrom_Ljava_io_File_Ljava_lang_Class_ == null)
				cb_extractFrom_Ljava_io_File_Ljava_lang_Class_ = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, IntPtr, IntPtr>) n_ExtractFrom_Ljava_io_File_Ljava_lang_Class_);
			return cb_extractFrom_Ljava_io_File_Ljava_lang_Class_;
		}

		/// <summary>
		/// Wraps the incoming File and Class without ownership before calling the managed
		/// ExtractFrom; its result goes back to Java as a new local reference.
		/// </summary>
		static IntPtr n_ExtractFrom_Ljava_io_File_Ljava_lang_Class_ (IntPtr jnienv, IntPtr native__this, IntPtr native_file, IntPtr native_clazz)
		{
			global::Com.Vungle.Warren.Persistence.FilePersistor __this = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Persistence.FilePersistor> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Java.IO.File @file = global::Java.Lang.Object.GetObject<global::Java.IO.File> (native_file, JniHandleOwnership.DoNotTransfer);
			global::Java.Lang.Class clazz = global::Java.Lang.Object.GetObject<global::Java.Lang.Class> (native_clazz, JniHandleOwnership.DoNotTransfer);
			IntPtr __ret = JNIEnv.ToLocalJniHandle (__this.ExtractFrom (@file, clazz));
			return __ret;
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.persistence']/class[@name='FilePersistor']/method[@name='extractFrom' and count(parameter)=2 and parameter[1][@type='java.io.File'] and parameter[2][@type='java.lang.Class&lt;T&gt;']]"
		[Register ("extractFrom", "(Ljava/io/File;Ljava/lang/Class;)Lcom/vungle/warren/persistence/Memorable;", "GetExtractFrom_Ljava_io_File_Ljava_lang_Class_Handler")]
		[global::Java.Interop.JavaTypeParameters (new string [] {"T extends com.vungle.warren.persistence.Memorable"})]
		public virtual unsafe global::Java.Lang.Object ExtractFrom (global::Java.IO.File file, global::Java.Lang.Class clazz)
		{
			if (id_extractFrom_Ljava_io_File_Ljava_lang_Class_ == IntPtr.Zero)
				id_extractFrom_Ljava_io_File_Ljava_lang_Class_ = JNIEnv.GetMethodID (class_ref, "extractFrom", "(Ljava/io/File;Ljava/lang/Class;)Lcom/vungle/warren/persistence/Memorable;");
			// Two JValues carry the handles of file and clazz in Java parameter order, and neither
			// needs deleting because no new references are made.
			JValue* __args = stackalloc JValue [2];
			__args [0] = new JValue (file);
			__args [1] = new JValue (clazz);
			global::Java.Lang.Object __ret;
			// The Java method is typed to return Memorable, yet the wrapper hands back
			// Java.Lang.Object, so callers convert it to the type clazz names.
			if (GetType () == ThresholdType)
				__ret = global::Java.Lang.Object.GetObject<global::Java.Lang.Object> (JNIEnv.CallObjectMethod  (Handle, id_extractFrom_Ljava_io_File_Ljava_lang_Class_, __args), JniHandleOwnership.TransferLocalRef);
			else
				__ret = global::Java.Lang.Object.GetObject<global::Java.Lang.Object> (JNIEnv.CallNonvirtualObjectMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "extractFrom", "(Ljava/io/File;Ljava/lang/Class;)Lcom/vungle/warren/persistence/Memorable;"), __args), JniHandleOwnership.TransferLocalRef);
			return __ret;
		}

#pragma warning disable 0169
		static Delegate cb_find_Ljava_lang_String_Ljava_lang_Class_;
		static IntPtr id_find_Ljava_lang_String_Ljava_lang_Class_;
#pragma warning restore 0169

		static Delegate GetFind_Ljava_lang_String_Ljava_lang_Class_Handler ()
		{
			if (cb_find_Ljava_lang_String_Ljava_lang_Class_ == null)
				cb_find_Ljava_lang_String_Ljava_lang_Class_ = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, IntPtr, IntPtr>) n_Find_Ljava_lang_String_Ljava_lang_Class_);
			return cb_find_Ljava_lang_String_Ljava_lang_Class_;
		}

		static IntPtr n_Find_Ljava_lang_String_Ljava_lang_Class_ (IntPtr jnienv, IntPtr native__this, IntPtr native_key, IntPtr native_clazz)
		{
			global::Com.Vungle.Warren.Persistence.FilePersistor __this = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Persistence.FilePersistor> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// The key is copied into a managed string without freeing the Java caller's reference.
			string key = JNIEnv.GetString (native_key, JniHandleOwnership.DoNotTransfer);
			global::Java.Lang.Class clazz = global::Java.Lang.Object.GetObject<global::Java.Lang.Class> (native_clazz, JniHandleOwnership.DoNotTransfer);
			// ToLocalJniHandle makes a new local reference to the found object for Java to own; a
			// null result goes back as a null reference.
			IntPtr __ret = JNIEnv.ToLocalJniHandle (__this.Find (key, clazz));
			return __ret;
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.persistence']/class[@name='FilePersistor']/method[@name='find' and count(parameter)=2 and parameter[1][@type='java.lang.String'] and parameter[2][@type='java.lang.Class&lt;T&gt;']]"
		[global::Java.Interop.JavaTypeParameters (new string [] {"T extends com.vungle.warren.persistence.Memorable"})]
		[Register ("find", "(Ljava/lang/String;Ljava/lang/Class;)Lcom/vungle/warren/persistence/Memorable;", "GetFind_Ljava_lang_String_Ljava_lang_Class_Handler")]
		public virtual unsafe global::Java.Lang.Object Find (string key, global::Java.Lang.Class clazz)
		{
			if (id_find_Ljava_lang_String_Ljava_lang_Class_ == IntPtr.Zero)
				id_find_Ljava_lang_String_Ljava_lang_Class_ = JNIEnv.GetMethodID (class_ref, "find", "(Ljava/lang/String;Ljava/lang/Class;)Lcom/vungle/warren/persistence/Memorable;");
			// The key has to be a Java string for the call. The finally deletes that local
			// reference whether find returns or throws, so repeated lookups do not pile references
			// into the local table.
			IntPtr native_key = JNIEnv.NewString (key);
			try {
				JValue* __args = stackalloc JValue [2];
				__args [0] = new JValue (native_key);
				__args [1] = new JValue (clazz);
				global::Java.Lang.Object __ret;
				if (GetType () == ThresholdType)
					__ret = global::Java.Lang.Object.GetObject<global::Java.Lang.Object> (JNIEnv.CallObjectMethod  (Handle, id_find_Ljava_lang_String_Ljava_lang_Class_, __args), JniHandleOwnership.TransferLocalRef);
				else
					__ret = global::Java.Lang.Object.GetObject<global::Java.Lang.Object> (JNIEnv.CallNonvirtualObjectMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "find", "(Ljava/lang/String;Ljava/lang/Class;)Lcom/vungle/warren/persistence/Memorable;"), __args), JniHandleOwnership.TransferLocalRef);
				// Returning inside try still runs the finally, so native_key is freed after the
				// result has been wrapped.
				return __ret;
			} finally {
				JNIEnv.DeleteLocalRef (native_key);
			}
		}

#pragma warning disable 0169
		static Delegate cb_findAll_Ljava_util_Set_Ljava_lang_Class_;
		static IntPtr id_findAll_Ljava_util_Set_Ljava_lang_Class_;
#pragma warning restore 0169

		static Delegate GetFindAll_Ljava_util_Set_Ljava_lang_Class_Handler ()
		{
			if (cb_findAll_Ljava_util_Set_Ljava_lang_Class_ == null)
				cb_findAll_Ljava_util_Set_Ljava_lang_Class_ = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, IntPtr, IntPtr>) n_FindAll_Ljava_util_Set_Ljava_lang_Class_);
			return cb_findAll_Ljava_util_Set_Ljava_lang_Class_;
		}

		static IntPtr n_FindAll_Ljava_util_Set_Ljava_lang_Class_ (IntPtr jnienv, IntPtr native__this, IntPtr native_keys, IntPtr native_clazz)
		{
			global::Com.Vungle.Warren.Persistence.FilePersistor __this = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Persistence.FilePersistor> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// The Java Set of keys is presented as ICollection<string> through JavaSet<string>
			// without taking ownership, and the managed FindAll's list goes back as a new Java
			// list reference.
			global::System.Collections.Generic.ICollection<string> keys = JavaSet<string>.FromJniHandle (native_keys, JniHandleOwnership.DoNotTransfer);
			global::Java.Lang.Class clazz = global::Java.Lang.Object.GetObject<global::Java.Lang.Class> (native_clazz, JniHandleOwnership.DoNotTransfer);
			IntPtr __ret = JavaList.ToLocalJniHandle (__this.FindAll (keys, clazz));
			return __ret;
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.persistence']/class[@name='FilePersistor']/method[@name='findAll' and count(parameter)=2 and parameter[1][@type='java.util.Set&lt;java.lang.String&gt;'] and parameter[2][@type='java.lang.Class&lt;T&gt;']]"
		[global::Java.Interop.JavaTypeParameters (new string [] {"T extends com.vungle.warren.persistence.Memorable"})]
		[Register ("findAll", "(Ljava/util/Set;Ljava/lang/Class;)Ljava/util/List;", "GetFindAll_Ljava_util_Set_Ljava_lang_Class_Handler")]
		public virtual unsafe global::System.Collections.IList FindAll (global::System.Collections.Generic.ICollection<string> keys, global::Java.Lang.Class clazz)
		{
			if (id_findAll_Ljava_util_Set_Ljava_lang_Class_ == IntPtr.Zero)
				id_findAll_Ljava_util_Set_Ljava_lang_Class_ = JNIEnv.GetMethodID (class_ref, "findAll", "(Ljava/util/Set;Ljava/lang/Class;)Ljava/util/List;");
			// The managed keys become a java.util.Set local reference, released in finally. Since
			// a Set holds no duplicates, a key repeated in the managed collection reaches Java
			// once.
			IntPtr native_keys = JavaSet<string>.ToLocalJniHandle (keys);
			try {
				JValue* __args = stackalloc JValue [2];
				__args [0] = new JValue (native_keys);
				__args [1] = new JValue (clazz);
				global::System.Collections.IList __ret;
				// The returned Java list is wrapped by JavaList, which takes over its local
				// reference on either branch.
				if (GetType () == ThresholdType)
					__ret = JavaList.FromJniHandle (JNIEnv.CallObjectMethod  (Handle, id_findAll_Ljava_util_Set_Ljava_lang_Class_, __args), JniHandleOwnership.TransferLocalRef);
				else
					__ret = JavaList.FromJniHandle (JNIEnv.CallNonvirtualObjectMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "findAll", "(Ljava/util/Set;Ljava/lang/Class;)Ljava/util/List;"), __args), JniHandleOwnership.TransferLocalRef);
				return __ret;
			} finally {
				JNIEnv.DeleteLocalRef (native_keys);
			}
		}

#pragma warning disable 0169
		static Delegate cb_init_ILcom_vungle_warren_persistence_Persistor_MigrationCallback_;
		static IntPtr id_init_ILcom_vungle_warren_persistence_Persistor_MigrationCallback_;
#pragma warning restore 0169

		static Delegate GetInit_ILcom_vungle_warren_persistence_Persistor_MigrationCallback_Handler ()
		{
			if (cb_init_ILcom_vungle_warren_persistence_Persistor_MigrationCallback_ == null)
				cb_init_ILcom_vungle_warren_persistence_Persistor_MigrationCallback_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, int, IntPtr>) n_Init_ILcom_vungle_warren_persistence_Persistor_MigrationCallback_);
			return cb_init_ILcom_vungle_warren_persistence_Persistor_MigrationCallback_;
		}

		static void n_Init_ILcom_vungle_warren_persistence_Persistor_MigrationCallback_ (IntPtr jnienv, IntPtr native__this, int currentVersion, IntPtr native_migrationCallback)
		{
			global::Com.Vungle.Warren.Persistence.FilePersistor __this = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Persistence.FilePersistor> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// Only the callback needs wrapping; the primitive currentVersion arrives as a plain
			// int.
			global::Com.Vungle.Warren.Persistence.IPersistorMigrationCallback migrationCallback = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Persistence.IPersistorMigrationCallback> (native_migrationCallback, JniHandleOwnership.DoNotTransfer);
			__this.Init (currentVersion, migrationCallback);
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.persistence']/class[@name='FilePersistor']/method[@name='init' and count(parameter)=2 and parameter[1][@type='int'] and parameter[2][@type='com.vungle.warren.persistence.Persistor.MigrationCallback']]"
		[Register ("init", "(ILcom/vungle/warren/persistence/Persistor$MigrationCallback;)V", "GetInit_ILcom_vungle_warren_persistence_Persistor_MigrationCallback_Handler")]
		public virtual unsafe void Init (int currentVersion, global::Com.Vungle.Warren.Persistence.IPersistorMigrationCallback migrationCallback)
		{
			if (id_init_ILcom_vungle_warren_persistence_Persistor_MigrationCallback_ == IntPtr.Zero)
				id_init_ILcom_vungle_warren_persistence_Persistor_MigrationCallback_ = JNIEnv.GetMethodID (class_ref, "init", "(ILcom/vungle/warren/persistence/Persistor$MigrationCallback;)V");
			// currentVersion travels as a JNI int and migrationCallback as its existing handle, in
			// the order the (I...)V signature expects.
			JValue* __args = stackalloc JValue [2];
			__args [0] = new JValue (currentVersion);
			__args [1] = new JValue (migrationCallback);
			// Both branches pass the same arguments; only the dispatch mode differs.
			if (GetType () == ThresholdType)
				JNIEnv.CallVoidMethod  (Handle, id_init_ILcom_vungle_warren_persistence_Persistor_MigrationCallback_, __args);
			else
				JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "init", "(ILcom/vungle/warren/persistence/Persistor$MigrationCallback;)V"), __args);
		}

#pragma warning disable 0169
		static Delegate cb_migrateData_IILjava_lang_Class_Lcom_vungle_warren_persistence_Persistor_Transformation_;
		static IntPtr id_migrateData_IILjava_lang_Class_Lcom_vungle_warren_persistence_Persistor_Transformation_;
#pragma warning restore 0169

		static Delegate GetMigrateData_IILjava_lang_Class_Lcom_vungle_warren_persistence_Persistor_Transformation_Handler ()
		{
			if (cb_migrateData_IILjava_lang_Class_Lcom_vungle_warren_persistence_Persistor_Transformation_ == null)
				cb_migrateData_IILjava_lang_Class_Lcom_vungle_warren_persistence_Persistor_Transformation_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, int, int, IntPtr, IntPtr>) n_MigrateData_IILjava_lang_Class_Lcom_vungle_warren_persistence_Persistor_Transformation_);
			return cb_migrateData_IILjava_lang_Class_Lcom_vungle_warren_persistence_Persistor_Transformation_;
		}

		/// <summary>
		/// Java entry for an overridden MigrateData: the two int versions pass through as they are,
		/// while clazz and transformation are wrapped without ownership.
		/// </summary>
		static void n_MigrateData_IILjava_lang_Class_Lcom_vungle_warren_persistence_Persistor_Transformation_ (IntPtr jnienv, IntPtr native__this, int oldVersion, int newVersion, IntPtr native_clazz, IntPtr native_transformation)
		{
			global::Com.Vungle.Warren.Persistence.FilePersistor __this = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Persistence.FilePersistor> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Java.Lang.Class clazz = global::Java.Lang.Object.GetObject<global::Java.Lang.Class> (native_clazz, JniHandleOwnership.DoNotTransfer);
			global::Com.Vungle.Warren.Persistence.IPersistorTransformation transformation = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Persistence.IPersistorTransformation> (native_transformation, JniHandleOwnership.DoNotTransfer);
			__this.MigrateData (oldVersion, newVersion, clazz, transformation);
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.persistence']/class[@name='FilePersistor']/method[@name='migrateData' and count(parameter)=4 and parameter[1][@type='int'] and parameter[2][@type='int'] and parameter[3][@type='java.lang.Class&lt;T&gt;'] and parameter[4][@type='com.vungle.warren.persistence.Persistor.Transformation']]"
		[global::Java.Interop.JavaTypeParameters (new string [] {"T extends com.vungle.warren.persistence.Memorable"})]
		[Register ("migrateData", "(IILjava/lang/Class;Lcom/vungle/warren/persistence/Persistor$Transformation;)V", "GetMigrateData_IILjava_lang_Class_Lcom_vungle_warren_persistence_Persistor_Transformation_Handler")]
		public virtual unsafe void MigrateData (int oldVersion, int newVersion, global::Java.Lang.Class clazz, global::Com.Vungle.Warren.Persistence.IPersistorTransformation transformation)
		{
			if (id_migrateData_IILjava_lang_Class_Lcom_vungle_warren_persistence_Persistor_Transformation_ == IntPtr.Zero)
				id_migrateData_IILjava_lang_Class_Lcom_vungle_warren_persistence_Persistor_Transformation_ = JNIEnv.GetMethodID (class_ref, "migrateData", "(IILjava/lang/Class;Lcom/vungle/warren/persistence/Persistor$Transformation;)V");
			// Four JValues in signature order (int, int, Class, Transformation): MigrateData(1, 2,
			// c, t) puts 1 and 2 in slots 0 and 1 and the handles of c and t in slots 2 and 3.
			JValue* __args = stackalloc JValue [4];
			__args [0] = new JValue (oldVersion);
			__args [1] = new JValue (newVersion);
			__args [2] = new JValue (clazz);
			__args [3] = new JValue (transformation);
			if (GetType () == ThresholdType)
				JNIEnv.CallVoidMethod  (Handle, id_migrateData_IILjava_lang_Class_Lcom_vungle_warren_persistence_Persistor_Transformation_, __args);
			else
				JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "migrateData", "(IILjava/lang/Class;Lcom/vungle/warren/persistence/Persistor$Transformation;)V"), __args);
		}

#pragma warning disable 0169
		/// <summary>
		/// Save has two overloads, one for a single Memorable and one for a list. Each has its own
		/// delegate and method ID because the JNI signatures differ:
		/// (Lcom/vungle/warren/persistence/Memorable;)Z versus (Ljava/util/List;)Z.
		/// </summary>
		static Delegate cb_save_Lcom_vungle_warren_persistence_Memorable_;
		static IntPtr id_save_Lcom_vungle_warren_persistence_Memorable_;
#pragma warning restore 0169

		static Delegate GetSave_Lcom_vungle_warren_persistence_Memorable_Handler ()
		{
			if (cb_save_Lcom_vungle_warren_persistence_Memorable_ == null)
				cb_save_Lcom_vungle_warren_persistence_Memorable_ = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, bool>) n_Save_Lcom_vungle_warren_persistence_Memorable_);
			return cb_save_Lcom_vungle_warren_persistence_Memorable_;
		}

		/// <summary>
		/// Single-record save entry from Java; the Memorable is wrapped as IMemorable without
		/// ownership.
		/// </summary>
		static bool n_Save_Lcom_vungle_warren_persistence_Memorable_ (IntPtr jnienv, IntPtr native__this, IntPtr native_m)
		{
			global::Com.Vungle.Warren.Persistence.FilePersistor __this = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Persistence.FilePersistor> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Com.Vungle.Warren.Persistence.IMemorable m = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Persistence.IMemorable> (native_m, JniHandleOwnership.DoNotTransfer);
			bool __ret = __this.Save (m);
			return __ret;
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.persistence']/class[@name='FilePersistor']/method[@name='save' and count(parameter)=1 and parameter[1][@type='com.vungle.warren.persistence.Memorable']]"
		[Register ("save", "(Lcom/vungle/warren/persistence/Memorable;)Z", "GetSave_Lcom_vungle_warren_persistence_Memorable_Handler")]
		public virtual unsafe bool Save (global::Com.Vungle.Warren.Persistence.IMemorable m)
		{
			if (id_save_Lcom_vungle_warren_persistence_Memorable_ == IntPtr.Zero)
				id_save_Lcom_vungle_warren_persistence_Memorable_ = JNIEnv.GetMethodID (class_ref, "save", "(Lcom/vungle/warren/persistence/Memorable;)Z");
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (m);
			bool __ret;
			if (GetType () == ThresholdType)
				__ret = JNIEnv.CallBooleanMethod  (Handle, id_save_Lcom_vungle_warren_persistence_Memorable_, __args);
			else
				__ret = JNIEnv.CallNonvirtualBooleanMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "save", "(Lcom/vungle/warren/persistence/Memorable;)Z"), __args);
			return __ret;
		}

#pragma warning disable 0169
		/// <summary>
		/// Cache slots for the list overload of save, kept apart from the single-record slots
		/// above.
		/// </summary>
		static Delegate cb_save_Ljava_util_List_;
		static IntPtr id_save_Ljava_util_List_;
#pragma warning restore 0169

		static Delegate GetSave_Ljava_util_List_Handler ()
		{
			if (cb_save_Ljava_util_List_ == null)
				cb_save_Ljava_util_List_ = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, bool>) n_Save_Ljava_util_List_);
			return cb_save_Ljava_util_List_;
		}

		static bool n_Save_Ljava_util_List_ (IntPtr jnienv, IntPtr native__this, IntPtr native_memorables)
		{
			global::Com.Vungle.Warren.Persistence.FilePersistor __this = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Persistence.FilePersistor> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// The incoming Java list is viewed as IList<IMemorable> without taking ownership, so
			// the managed Save(IList) works on the Java caller's list.
			global::System.Collections.Generic.IList<global::Com.Vungle.Warren.Persistence.IMemorable> memorables = JavaList<global::Com.Vungle.Warren.Persistence.IMemorable>.FromJniHandle (native_memorables, JniHandleOwnership.DoNotTransfer);
			bool __ret = __this.Save (memorables);
			return __ret;
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.persistence']/class[@name='FilePersistor']/method[@name='save' and count(parameter)=1 and parameter[1][@type='java.util.List&lt;com.vungle.warren.persistence.Memorable&gt;']]"
		[Register ("save", "(Ljava/util/List;)Z", "GetSave_Ljava_util_List_Handler")]
		public virtual unsafe bool Save (global::System.Collections.Generic.IList<global::Com.Vungle.Warren.Persistence.IMemorable> memorables)
		{
			if (id_save_Ljava_util_List_ == IntPtr.Zero)
				id_save_Ljava_util_List_ = JNIEnv.GetMethodID (class_ref, "save", "(Ljava/util/List;)Z");
			// The managed list becomes a java.util.List local reference for the call; the finally
			// deletes it whether the save succeeds, fails or throws.
			IntPtr native_memorables = JavaList<global::Com.Vungle.Warren.Persistence.IMemorable>.ToLocalJniHandle (memorables);
			try {
				JValue* __args = stackalloc JValue [1];
				__args [0] = new JValue (native_memorables);
				bool __ret;
				if (GetType () == ThresholdType)
					__ret = JNIEnv.CallBooleanMethod  (Handle, id_save_Ljava_util_List_, __args);
				else
					__ret = JNIEnv.CallNonvirtualBooleanMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "save", "(Ljava/util/List;)Z"), __args);
				return __ret;
			} finally {
				JNIEnv.DeleteLocalRef (native_memorables);
			}
		}

		// Metadata.xml XPath class reference: path="/api/package[@name='com.vungle.warren.persistence']/class[@name='FilePersistor.Version']"
		[global::Android.Runtime.Register ("com/vungle/warren/persistence/FilePersistor$Version", DoNotGenerateAcw=true)]
		public partial class Version : global::Java.Lang.Object, global::Com.Vungle.Warren.Persistence.IMemorable {


			/// <summary>
			/// Marked new because it hides FilePersistor's fields of the same name: Version
			/// resolves against its own Java class, FilePersistor$Version.
			/// </summary>
			internal new static IntPtr java_class_handle;
			internal new static IntPtr class_ref {
				get {
					return JNIEnv.FindClass ("com/vungle/warren/persistence/FilePersistor$Version", ref java_class_handle);
				}
			}

			protected override IntPtr ThresholdClass {
				get { return class_ref; }
			}

			/// <summary>
			/// For Version, ThresholdType is the nested type itself, so a managed subclass of
			/// Version takes the non-virtual path in Id, GetVersion and ToByteArray.
			/// </summary>
			protected override global::System.Type ThresholdType {
				get { return typeof (FilePersistor.Version); }
			}

			protected Version (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

			/// <summary>
			/// Method ID of the byte[] constructor, looked up only when the exact Version type is
			/// constructed.
			/// </summary>
			static IntPtr id_ctor_arrayB;
			// Metadata.xml XPath constructor reference: path="/api/package[@name='com.vungle.warren.persistence']/class[@name='FilePersistor.Version']/constructor[@name='FilePersistor.Version' and count(parameter)=1 and parameter[1][@type='byte[]']]"
			[Register (".ctor", "([B)V", "")]
			public unsafe Version (byte[] bytes)
				: base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
			{
				if (Handle != IntPtr.Zero)
					return;

				// The managed bytes are copied into a new Java byte[] whose local reference is
				// released in finally. Before that, CopyArray copies the Java array back into
				// bytes, so any change the Java constructor made shows up in the caller's array.
				IntPtr native_bytes = JNIEnv.NewArray (bytes);
				try {
					JValue* __args = stackalloc JValue [1];
					__args [0] = new JValue (native_bytes);
					if (GetType () != typeof (FilePersistor.Version)) {
						SetHandle (
								global::Android.Runtime.JNIEnv.StartCreateInstance (GetType (), "([B)V", __args),
								JniHandleOwnership.TransferLocalRef);
						global::Android.Runtime.JNIEnv.FinishCreateInstance (Handle, "([B)V", __args);
						return;
					}

					if (id_ctor_arrayB == IntPtr.Zero)
						id_ctor_arrayB = JNIEnv.GetMethodID (class_ref, "<init>", "([B)V");
					SetHandle (
							global::Android.Runtime.JNIEnv.StartCreateInstance (class_ref, id_ctor_arrayB, __args),
							JniHandleOwnership.TransferLocalRef);
					JNIEnv.FinishCreateInstance (Handle, class_ref, id_ctor_arrayB, __args);
				} finally {
					// For a null bytes array, both the copy-back and the delete are skipped.
					if (bytes != null) {
						JNIEnv.CopyArray (native_bytes, bytes);
						JNIEnv.DeleteLocalRef (native_bytes);
					}
				}
			}

			/// <summary>
			/// Method ID for the (int, String, long) constructor, cached separately from the byte[]
			/// one.
			/// </summary>
			static IntPtr id_ctor_ILjava_lang_String_J;
			// Metadata.xml XPath constructor reference: path="/api/package[@name='com.vungle.warren.persistence']/class[@name='FilePersistor.Version']/constructor[@name='FilePersistor.Version' and count(parameter)=3 and parameter[1][@type='int'] and parameter[2][@type='java.lang.String'] and parameter[3][@type='long']]"
			[Register (".ctor", "(ILjava/lang/String;J)V", "")]
			public unsafe Version (int versionInt, string reason, long timestamp)
				: base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
			{
				if (Handle != IntPtr.Zero)
					return;

				// reason becomes a Java string for the constructor, and its local reference is
				// deleted in finally whether construction succeeds or fails.
				IntPtr native_reason = JNIEnv.NewString (reason);
				try {
					// Slot order follows (ILjava/lang/String;J)V: for Version(3, r, 100L), slot 0
					// holds the int 3, slot 1 the handle of the Java copy of r, and slot 2 the
					// long 100.
					JValue* __args = stackalloc JValue [3];
					__args [0] = new JValue (versionInt);
					__args [1] = new JValue (native_reason);
					__args [2] = new JValue (timestamp);
					// A managed subclass of Version is built from its own Java counterpart type;
					// otherwise the cached constructor ID on FilePersistor$Version is used.
					if (GetType () != typeof (FilePersistor.Version)) {
						SetHandle (
								global::Android.Runtime.JNIEnv.StartCreateInstance (GetType (), "(ILjava/lang/String;J)V", __args),
								JniHandleOwnership.TransferLocalRef);
						global::Android.Runtime.JNIEnv.FinishCreateInstance (Handle, "(ILjava/lang/String;J)V", __args);
						return;
					}

					if (id_ctor_ILjava_lang_String_J == IntPtr.Zero)
						id_ctor_ILjava_lang_String_J = JNIEnv.GetMethodID (class_ref, "<init>", "(ILjava/lang/String;J)V");
					SetHandle (
							global::Android.Runtime.JNIEnv.StartCreateInstance (class_ref, id_ctor_ILjava_lang_String_J, __args),
							JniHandleOwnership.TransferLocalRef);
					JNIEnv.FinishCreateInstance (Handle, class_ref, id_ctor_ILjava_lang_String_J, __args);
				} finally {
					JNIEnv.DeleteLocalRef (native_reason);
				}
			}


#pragma warning disable 0169
			static Delegate cb_getId;
			static IntPtr id_getId;
#pragma warning restore 0169

			static Delegate GetGetIdHandler ()
			{
				if (cb_getId == null)
					cb_getId = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetId);
				return cb_getId;
			}

			/// <summary>
			/// Java reaches a managed override of Id here; the managed string becomes a new Java
			/// string returned as a local reference.
			/// </summary>
			static IntPtr n_GetId (IntPtr jnienv, IntPtr native__this)
			{
				global::Com.Vungle.Warren.Persistence.FilePersistor.Version __this = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Persistence.FilePersistor.Version> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
				return JNIEnv.NewString (__this.Id);
			}

			public virtual unsafe string Id {
				// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.persistence']/class[@name='FilePersistor.Version']/method[@name='getId' and count(parameter)=0]"
				[Register ("getId", "()Ljava/lang/String;", "GetGetIdHandler")]
				get {
					// This static ID cache belongs to Version and is separate from FilePersistor's
					// statics, which sit on a different Java class.
					if (id_getId == IntPtr.Zero)
						id_getId = JNIEnv.GetMethodID (class_ref, "getId", "()Ljava/lang/String;");
					// Plain Version uses a virtual call; subclasses call non-virtually so that
					// Java's getId runs instead of the managed override.
					if (GetType () == ThresholdType)
						return JNIEnv.GetString (JNIEnv.CallObjectMethod  (Handle, id_getId), JniHandleOwnership.TransferLocalRef);
					else
						return JNIEnv.GetString (JNIEnv.CallNonvirtualObjectMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getId", "()Ljava/lang/String;")), JniHandleOwnership.TransferLocalRef);
				}
			}

#pragma warning disable 0169
			static Delegate cb_getVersion;
			static IntPtr id_getVersion;
#pragma warning restore 0169

			static Delegate GetGetVersionHandler ()
			{
				if (cb_getVersion == null)
					cb_getVersion = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, int>) n_GetVersion);
				return cb_getVersion;
			}

			static int n_GetVersion (IntPtr jnienv, IntPtr native__this)
			{
				global::Com.Vungle.Warren.Persistence.FilePersistor.Version __this = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Persistence.FilePersistor.Version> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
				// The int result goes straight back to Java; no references are involved.
				return __this.GetVersion ();
			}

			// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.persistence']/class[@name='FilePersistor.Version']/method[@name='getVersion' and count(parameter)=0]"
			[Register ("getVersion", "()I", "GetGetVersionHandler")]
			public virtual unsafe int GetVersion ()
			{
				if (id_getVersion == IntPtr.Zero)
					id_getVersion = JNIEnv.GetMethodID (class_ref, "getVersion", "()I");
				// An int return needs no ownership handling, unlike the string and array members
				// of Version.
				if (GetType () == ThresholdType)
					return JNIEnv.CallIntMethod  (Handle, id_getVersion);
				else
					return JNIEnv.CallNonvirtualIntMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getVersion", "()I"));
			}

#pragma warning disable 0169
			static Delegate cb_toByteArray;
			static IntPtr id_toByteArray;
#pragma warning restore 0169

			static Delegate GetToByteArrayHandler ()
			{
				if (cb_toByteArray == null)
					cb_toByteArray = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_ToByteArray);
				return cb_toByteArray;
			}

			static IntPtr n_ToByteArray (IntPtr jnienv, IntPtr native__this)
			{
				global::Com.Vungle.Warren.Persistence.FilePersistor.Version __this = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Persistence.FilePersistor.Version> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
				// The result of a managed ToByteArray override is copied into a new Java byte[]
				// for the Java caller.
				return JNIEnv.NewArray (__this.ToByteArray ());
			}

			// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.persistence']/class[@name='FilePersistor.Version']/method[@name='toByteArray' and count(parameter)=0]"
			[Register ("toByteArray", "()[B", "GetToByteArrayHandler")]
			public virtual unsafe byte[] ToByteArray ()
			{
				if (id_toByteArray == IntPtr.Zero)
					id_toByteArray = JNIEnv.GetMethodID (class_ref, "toByteArray", "()[B");
				// On both paths, the returned Java byte[] is copied into a fresh managed array and
				// its local reference freed.
				if (GetType () == ThresholdType)
					return (byte[]) JNIEnv.GetArray (JNIEnv.CallObjectMethod  (Handle, id_toByteArray), JniHandleOwnership.TransferLocalRef, typeof (byte));
				else
					return (byte[]) JNIEnv.GetArray (JNIEnv.CallNonvirtualObjectMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "toByteArray", "()[B")), JniHandleOwnership.TransferLocalRef, typeof (byte));
			}
		}
	}
}
