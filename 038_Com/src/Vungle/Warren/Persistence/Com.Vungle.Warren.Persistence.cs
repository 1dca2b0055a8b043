/*
 * Wraps two Java persistence types for .NET code through JNI. The first is an invoker that lets
 * managed code call getId and toByteArray on any Java object implementing the Java Resource
 * interface. The second is MemoryUtils, whose static methods write strings, arrays, maps and
 * Memorable objects into a java.io.ByteArrayOutputStream and read them back from a
 * java.nio.ByteBuffer. Each managed-to-Java call caches its JNI method ID on first use, turns the
 * managed arguments into JNI references, and invokes the Java method. Where Java returns a value,
 * the call wraps the returned local reference in a managed object that takes it over. Local
 * references made for arguments are deleted in finally blocks, so they are freed even when the
 * Java call throws.
 */
#pragma warning disable 1591

namespace Com.Vungle.Warren.Persistence {
	using System;
	using Android.Runtime;

	[global::Android.Runtime.Register ("com/vungle/warren/persistence/Resource", DoNotGenerateAcw=true)]
	internal partial class IResourceInvoker : global::Java.Lang.Object, global::Com.Vungle.Warren.Persistence.IResource {

		/// <summary>
		/// Resolved once when the type is first used, and used only for Validate's instance-of
		/// test; method lookups go through the per-instance class_ref instead.
		/// </summary>
		static IntPtr java_class_ref = JNIEnv.FindClass ("com/vungle/warren/persistence/Resource");

		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		protected override global::System.Type ThresholdType {
			get { return typeof (IResourceInvoker); }
		}

		/// <summary>
		/// Global reference to the concrete Java class of the wrapped object. The constructor takes
		/// it and Dispose releases it, leaving IntPtr.Zero behind.
		/// </summary>
		IntPtr class_ref;

		/// <summary>
		/// Hides the base GetObject so callers get the wrapper typed as IResource; transfer decides
		/// whether the wrapper takes over the caller's reference.
		/// </summary>
		public static new global::Com.Vungle.Warren.Persistence.IResource GetObject (IntPtr handle, global::Android.Runtime.JniHandleOwnership transfer)
		{
			return global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Persistence.IResource> (handle, transfer);
		}

		/// <summary>
		/// Runs inside the constructor's base initializer, so a handle whose object does not
		/// implement the Resource interface is rejected before any wrapper exists. The
		/// InvalidCastException message names the object's actual Java class.
		/// </summary>
		static IntPtr Validate (IntPtr handle)
		{
			if (!JNIEnv.IsInstanceOf (handle, java_class_ref))
				throw new InvalidCastException (string.Format ("Unable to convert instance of type '{0}' to type '{1}'.",
						JNIEnv.GetClassNameFromInstance (handle), "com.vungle.warren.persistence.Resource"));
			return handle;
		}

		protected override void Dispose (bool disposing)
		{
			// The zero check makes repeated Dispose calls harmless: the global reference is
			// deleted once, and the reset field makes later calls skip the delete.
			if (this.class_ref != IntPtr.Zero)
				JNIEnv.DeleteGlobalRef (this.class_ref);
			this.class_ref = IntPtr.Zero;
			base.Dispose (disposing);
		}

		public IResourceInvoker (IntPtr handle, JniHandleOwnership transfer) : base (Validate (handle), transfer)
		{
			// GetObjectClass yields a local reference, which is promoted to a global one so it
			// stays valid beyond this native frame. The local copy is then dropped so it does not
			// linger in the local reference table.
			IntPtr local_ref = JNIEnv.GetObjectClass (((global::Java.Lang.Object) this).Handle);
			this.class_ref = JNIEnv.NewGlobalRef (local_ref);
			JNIEnv.DeleteLocalRef (local_ref);
		}

		/// <summary>
		/// Delegate for the Java-to-managed getId callback, built once by GetGetIdHandler and
		/// reused after that.
		/// </summary>
		static Delegate cb_getId;
#pragma warning disable 0169
		static Delegate GetGetIdHandler ()
		{
			if (cb_getId == null)
				cb_getId = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetId);
			return cb_getId;
		}

		/// <summary>
		/// Java reaches this when a managed IResource implementation receives getId. The managed
		/// peer is looked up without taking the caller's reference, and the string goes back as a
		/// new local reference that Java then owns.
		/// </summary>
		static IntPtr n_GetId (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Vungle.Warren.Persistence.IResource __this = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Persistence.IResource> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.NewString (__this.Id);
		}
#pragma warning restore 0169

		/// <summary>
		/// Kept per instance rather than static because it is resolved against this instance's
		/// class_ref; IntPtr.Zero means it has not been looked up yet.
		/// </summary>
		IntPtr id_getId;
		public unsafe string Id {
			get {
				if (id_getId == IntPtr.Zero)
					id_getId = JNIEnv.GetMethodID (class_ref, "getId", "()Ljava/lang/String;");
				// TransferLocalRef lets GetString free the returned Java string reference after
				// copying it into a managed string.
				return JNIEnv.GetString (JNIEnv.CallObjectMethod (((global::Java.Lang.Object) this).Handle, id_getId), JniHandleOwnership.TransferLocalRef);
			}
		}

		static Delegate cb_toByteArray;
#pragma warning disable 0169
		static Delegate GetToByteArrayHandler ()
		{
			if (cb_toByteArray == null)
				cb_toByteArray = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_ToByteArray);
			return cb_toByteArray;
		}

		/// <summary>
		/// Java-side entry for toByteArray on a managed implementation; the managed byte array is
		/// copied into a new Java byte[] that is returned as a local reference.
		/// </summary>
		static IntPtr n_ToByteArray (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Vungle.Warren.Persistence.IResource __this = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Persistence.IResource> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.NewArray (__this.ToByteArray ());
		}
#pragma warning restore 0169

		IntPtr id_toByteArray;
		public unsafe byte[] ToByteArray ()
		{
			if (id_toByteArray == IntPtr.Zero)
				id_toByteArray = JNIEnv.GetMethodID (class_ref, "toByteArray", "()[B");
			// GetArray copies the Java byte[] into a new managed array and, because of
			// TransferLocalRef, releases the Java reference afterwards.
			return (byte[]) JNIEnv.GetArray (JNIEnv.CallObjectMethod (((global::Java.Lang.Object) this).Handle, id_toByteArray), JniHandleOwnership.TransferLocalRef, typeof (byte));
		}

	}

	[global::Android.Runtime.Register ("com/vungle/warren/persistence/MemoryUtils", DoNotGenerateAcw=true)]
	public partial class MemoryUtils : global::Java.Lang.Object {

		/// <summary>
		/// Cache slot that FindClass fills the first time class_ref is read; every static call
		/// below resolves its method ID against this class.
		/// </summary>
		internal static IntPtr java_class_handle;

		/// <summary>
		/// Each read goes through FindClass, which reuses the handle stored in java_class_handle
		/// once the first lookup has filled it.
		/// </summary>
		internal static new IntPtr class_ref {
			get { return JNIEnv.FindClass ("com/vungle/warren/persistence/MemoryUtils", ref java_class_handle); }
		}

		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		protected override global::System.Type ThresholdType {
			get { return typeof (MemoryUtils); }
		}

		/// <summary>
		/// Used when a managed peer is needed for an existing Java object; transfer tells the base
		/// how to treat javaReference.
		/// </summary>
		protected MemoryUtils (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		/// <summary>
		/// Default-constructor method ID, looked up lazily and only for the exact MemoryUtils type.
		/// </summary>
		static IntPtr id_ctor;

		[Register (".ctor", "()V", "")]
		public unsafe MemoryUtils () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// A non-zero Handle here means a Java instance already exists for this peer, so no
			// second Java object is created.
			if (Handle != IntPtr.Zero)
				return;

			try {
				// A managed subclass is created through its own Java counterpart, found from
				// GetType(), so the Java object matches the subclass and the cached MemoryUtils
				// constructor ID is skipped.
				if (GetType () != typeof (MemoryUtils)) {
					SetHandle (
							JNIEnv.StartCreateInstance (GetType (), "()V"),
							JniHandleOwnership.TransferLocalRef);
					JNIEnv.FinishCreateInstance (((global::Java.Lang.Object) this).Handle, "()V");
					return;
				}

				// The lookup happens on the first plain construction only; later instances reuse
				// the cached ID.
				if (id_ctor == IntPtr.Zero)
					id_ctor = JNIEnv.GetMethodID (class_ref, "<init>", "()V");
				SetHandle (
						JNIEnv.StartCreateInstance (class_ref, id_ctor),
						JniHandleOwnership.TransferLocalRef);
				JNIEnv.FinishCreateInstance (((global::Java.Lang.Object) this).Handle, class_ref, id_ctor);
			} finally {
			}
		}

		/// <summary>
		/// Extract and the other generic helpers take a Class argument because the Java type
		/// parameter T is erased. The result arrives as Java.Lang.Object, and callers convert it to
		/// the type named by clazz.
		/// </summary>
		static IntPtr id_extract_Ljava_nio_ByteBuffer_Ljava_lang_Class_;
		[global::Android.Runtime.Register ("extract", "(Ljava/nio/ByteBuffer;Ljava/lang/Class;)Ljava/lang/Object;", "")]
		[global::Java.Interop.JavaTypeParameters (new string [] {"T"})]
		public unsafe static global::Java.Lang.Object Extract (global::Java.Nio.ByteBuffer buffy, global::Java.Lang.Class clazz)
		{
			if (id_extract_Ljava_nio_ByteBuffer_Ljava_lang_Class_ == IntPtr.Zero)
				id_extract_Ljava_nio_ByteBuffer_Ljava_lang_Class_ = JNIEnv.GetStaticMethodID (class_ref, "extract", "(Ljava/nio/ByteBuffer;Ljava/lang/Class;)Ljava/lang/Object;");
			// The buffer and class travel as their existing handles inside JValue, so no local
			// references are created here and none need deleting.
			global::Java.Lang.Object __ret = global::Java.Lang.Object.GetObject<global::Java.Lang.Object> (JNIEnv.CallStaticObjectMethod  (class_ref, id_extract_Ljava_nio_ByteBuffer_Ljava_lang_Class_, new JValue (buffy), new JValue (clazz)), JniHandleOwnership.TransferLocalRef);
			return __ret;
		}

		static IntPtr id_extractArray_Ljava_nio_ByteBuffer_Ljava_lang_Class_;
		[global::Android.Runtime.Register ("extractArray", "(Ljava/nio/ByteBuffer;Ljava/lang/Class;)[Ljava/lang/Object;", "")]
		[global::Java.Interop.JavaTypeParameters (new string [] {"T"})]
		public unsafe static global::Java.Lang.Object[] ExtractArray (global::Java.Nio.ByteBuffer buffy, global::Java.Lang.Class clazz)
		{
			if (id_extractArray_Ljava_nio_ByteBuffer_Ljava_lang_Class_ == IntPtr.Zero)
				id_extractArray_Ljava_nio_ByteBuffer_Ljava_lang_Class_ = JNIEnv.GetStaticMethodID (class_ref, "extractArray", "(Ljava/nio/ByteBuffer;Ljava/lang/Class;)[Ljava/lang/Object;");
			// GetArray turns the returned Java Object[] into a managed array of wrappers and
			// releases the Java array reference.
			global::Java.Lang.Object[] __ret = (global::Java.Lang.Object[]) JNIEnv.GetArray (JNIEnv.CallStaticObjectMethod  (class_ref, id_extractArray_Ljava_nio_ByteBuffer_Ljava_lang_Class_, new JValue (buffy), new JValue (clazz)), JniHandleOwnership.TransferLocalRef, typeof (global::Java.Lang.Object));
			return __ret;
		}

		static IntPtr id_extractMap_Ljava_nio_ByteBuffer_Ljava_lang_Class_;
		[global::Android.Runtime.Register ("extractMap", "(Ljava/nio/ByteBuffer;Ljava/lang/Class;)Ljava/util/Map;", "")]
		[global::Java.Interop.JavaTypeParameters (new string [] {"T"})]
		public unsafe static global::System.Collections.IDictionary ExtractMap (global::Java.Nio.ByteBuffer buffy, global::Java.Lang.Class clazz)
		{
			if (id_extractMap_Ljava_nio_ByteBuffer_Ljava_lang_Class_ == IntPtr.Zero)
				id_extractMap_Ljava_nio_ByteBuffer_Ljava_lang_Class_ = JNIEnv.GetStaticMethodID (class_ref, "extractMap", "(Ljava/nio/ByteBuffer;Ljava/lang/Class;)Ljava/util/Map;");
			// Returns a non-generic IDictionary that wraps the returned Java map; key and value
			// types are not checked here.
			global::System.Collections.IDictionary __ret = global::Android.Runtime.JavaDictionary.FromJniHandle (JNIEnv.CallStaticObjectMethod  (class_ref, id_extractMap_Ljava_nio_ByteBuffer_Ljava_lang_Class_, new JValue (buffy), new JValue (clazz)), JniHandleOwnership.TransferLocalRef);
			return __ret;
		}

		static IntPtr id_extractMemorable_Ljava_nio_ByteBuffer_Ljava_lang_Class_;
		[global::Android.Runtime.Register ("extractMemorable", "(Ljava/nio/ByteBuffer;Ljava/lang/Class;)Lcom/vungle/warren/persistence/Memorable;", "")]
		[global::Java.Interop.JavaTypeParameters (new string [] {"T extends com.vungle.warren.persistence.Memorable"})]
		public unsafe static global::Java.Lang.Object ExtractMemorable (global::Java.Nio.ByteBuffer buffy, global::Java.Lang.Class clazz)
		{
			// The Java signature bounds T to Memorable, so the Java method returns a Memorable. It
			// still reaches managed code as Java.Lang.Object.
			if (id_extractMemorable_Ljava_nio_ByteBuffer_Ljava_lang_Class_ == IntPtr.Zero)
				id_extractMemorable_Ljava_nio_ByteBuffer_Ljava_lang_Class_ = JNIEnv.GetStaticMethodID (class_ref, "extractMemorable", "(Ljava/nio/ByteBuffer;Ljava/lang/Class;)Lcom/vungle/warren/persistence/Memorable;");
			global::Java.Lang.Object __ret = global::Java.Lang.Object.GetObject<global::Java.Lang.Object> (JNIEnv.CallStaticObjectMethod  (class_ref, id_extractMemorable_Ljava_nio_ByteBuffer_Ljava_lang_Class_, new JValue (buffy), new JValue (clazz)), JniHandleOwnership.TransferLocalRef);
			return __ret;
		}

		static IntPtr id_extractString_Ljava_nio_ByteBuffer_;
		[global::Android.Runtime.Register ("extractString", "(Ljava/nio/ByteBuffer;)Ljava/lang/String;", "")]
		public unsafe static string ExtractString (global::Java.Nio.ByteBuffer buffy)
		{
			if (id_extractString_Ljava_nio_ByteBuffer_ == IntPtr.Zero)
				id_extractString_Ljava_nio_ByteBuffer_ = JNIEnv.GetStaticMethodID (class_ref, "extractString", "(Ljava/nio/ByteBuffer;)Ljava/lang/String;");
			// The returned java.lang.String is copied into a managed string and its local
			// reference freed.
			string __ret = JNIEnv.GetString (JNIEnv.CallStaticObjectMethod  (class_ref, id_extractString_Ljava_nio_ByteBuffer_, new JValue (buffy)), JniHandleOwnership.TransferLocalRef);
			return __ret;
		}

		static IntPtr id_extractStringArray_Ljava_nio_ByteBuffer_;
		[global::Android.Runtime.Register ("extractStringArray", "(Ljava/nio/ByteBuffer;)[Ljava/lang/String;", "")]
		public unsafe static string[] ExtractStringArray (global::Java.Nio.ByteBuffer buffer)
		{
			if (id_extractStringArray_Ljava_nio_ByteBuffer_ == IntPtr.Zero)
				id_extractStringArray_Ljava_nio_ByteBuffer_ = JNIEnv.GetStaticMethodID (class_ref, "extractStringArray", "(Ljava/nio/ByteBuffer;)[Ljava/lang/String;");
			// Each element of the returned Java String[] becomes a managed string in a new array.
			string[] __ret = (string[]) JNIEnv.GetArray (JNIEnv.CallStaticObjectMethod  (class_ref, id_extractStringArray_Ljava_nio_ByteBuffer_, new JValue (buffer)), JniHandleOwnership.TransferLocalRef, typeof (string));
			return __ret;
		}

		static IntPtr id_extractStringMap_Ljava_nio_ByteBuffer_;
		[global::Android.Runtime.Register ("extractStringMap", "(Ljava/nio/ByteBuffer;)Ljava/util/Map;", "")]
		public unsafe static global::System.Collections.Generic.IDictionary<string, string> ExtractStringMap (global::Java.Nio.ByteBuffer buffy)
		{
			if (id_extractStringMap_Ljava_nio_ByteBuffer_ == IntPtr.Zero)
				id_extractStringMap_Ljava_nio_ByteBuffer_ = JNIEnv.GetStaticMethodID (class_ref, "extractStringMap", "(Ljava/nio/ByteBuffer;)Ljava/util/Map;");
			// Wraps the Java map as IDictionary<string, string>, with keys and values converted
			// between Java and managed strings.
			global::System.Collections.Generic.IDictionary<string, string> __ret = global::Android.Runtime.JavaDictionary<string, string>.FromJniHandle (JNIEnv.CallStaticObjectMethod  (class_ref, id_extractStringMap_Ljava_nio_ByteBuffer_, new JValue (buffy)), JniHandleOwnership.TransferLocalRef);
			return __ret;
		}

		/// <summary>
		/// The two ToBytes overloads differ only in their JNI signature, (I)[B for int and (J)[B
		/// for long. ToBytes(7) binds here and ToBytes(7L) to the next one, and each keeps its own
		/// method ID field.
		/// </summary>
		static IntPtr id_toBytes_I;
		[global::Android.Runtime.Register ("toBytes", "(I)[B", "")]
		public unsafe static byte[] ToBytes (int value)
		{
			if (id_toBytes_I == IntPtr.Zero)
				id_toBytes_I = JNIEnv.GetStaticMethodID (class_ref, "toBytes", "(I)[B");
			byte[] __ret = (byte[]) JNIEnv.GetArray (JNIEnv.CallStaticObjectMethod  (class_ref, id_toBytes_I, new JValue (value)), JniHandleOwnership.TransferLocalRef, typeof (byte));
			return __ret;
		}

		static IntPtr id_toBytes_J;
		[global::Android.Runtime.Register ("toBytes", "(J)[B", "")]
		public unsafe static byte[] ToBytes (long value)
		{
			if (id_toBytes_J == IntPtr.Zero)
				id_toBytes_J = JNIEnv.GetStaticMethodID (class_ref, "toBytes", "(J)[B");
			byte[] __ret = (byte[]) JNIEnv.GetArray (JNIEnv.CallStaticObjectMethod  (class_ref, id_toBytes_J, new JValue (value)), JniHandleOwnership.TransferLocalRef, typeof (byte));
			return __ret;
		}

		static IntPtr id_write_Ljava_lang_Object_Ljava_io_ByteArrayOutputStream_;
		[global::Android.Runtime.Register ("write", "(Ljava/lang/Object;Ljava/io/ByteArrayOutputStream;)V", "")]
		[global::Java.Interop.JavaTypeParameters (new string [] {"T"})]
		public unsafe static void Write (global::Java.Lang.Object value, global::Java.IO.ByteArrayOutputStream @out)
		{
			if (id_write_Ljava_lang_Object_Ljava_io_ByteArrayOutputStream_ == IntPtr.Zero)
				id_write_Ljava_lang_Object_Ljava_io_ByteArrayOutputStream_ = JNIEnv.GetStaticMethodID (class_ref, "write", "(Ljava/lang/Object;Ljava/io/ByteArrayOutputStream;)V");
			// ToLocalJniHandle makes a fresh local reference for value; the finally block deletes
			// it whether or not the Java write throws.
			IntPtr native_value = JNIEnv.ToLocalJniHandle (value);
			try {
				JNIEnv.CallStaticVoidMethod  (class_ref, id_write_Ljava_lang_Object_Ljava_io_ByteArrayOutputStream_, new JValue (native_value), new JValue (@out));
			} finally {
				JNIEnv.DeleteLocalRef (native_value);
			}
		}

		static IntPtr id_writeArray_arrayLjava_lang_Object_Ljava_io_ByteArrayOutputStream_;
		[global::Android.Runtime.Register ("writeArray", "([Ljava/lang/Object;Ljava/io/ByteArrayOutputStream;)V", "")]
		[global::Java.Interop.JavaTypeParameters (new string [] {"T"})]
		public unsafe static void WriteArray (global::Java.Lang.Object[] values, global::Java.IO.ByteArrayOutputStream @out)
		{
			if (id_writeArray_arrayLjava_lang_Object_Ljava_io_ByteArrayOutputStream_ == IntPtr.Zero)
				id_writeArray_arrayLjava_lang_Object_Ljava_io_ByteArrayOutputStream_ = JNIEnv.GetStaticMethodID (class_ref, "writeArray", "([Ljava/lang/Object;Ljava/io/ByteArrayOutputStream;)V");
			// NewArray builds a Java Object[] holding each wrapper's handle; after the call, the
			// copy-back in finally pulls the array's elements back into values.
			IntPtr native_values = JNIEnv.NewArray<global::Java.Lang.Object> (values);
			try {
				JNIEnv.CallStaticVoidMethod  (class_ref, id_writeArray_arrayLjava_lang_Object_Ljava_io_ByteArrayOutputStream_, new JValue (native_values), new JValue (@out));
			} finally {
				// The null guard skips the copy-back and the delete when values is null; for any
				// other array, the local reference is released even if the Java call threw.
				if (values != null) {
					JNIEnv.CopyArray (native_values, values);
					JNIEnv.DeleteLocalRef (native_values);
				}
			}
		}

		static IntPtr id_writeMap_Ljava_util_Map_Ljava_io_ByteArrayOutputStream_;
		[global::Android.Runtime.Register ("writeMap", "(Ljava/util/Map;Ljava/io/ByteArrayOutputStream;)V", "")]
		[global::Java.Interop.JavaTypeParameters (new string [] {"T"})]
		public unsafe static void WriteMap (global::System.Collections.IDictionary map, global::Java.IO.ByteArrayOutputStream @out)
		{
			if (id_writeMap_Ljava_util_Map_Ljava_io_ByteArrayOutputStream_ == IntPtr.Zero)
				id_writeMap_Ljava_util_Map_Ljava_io_ByteArrayOutputStream_ = JNIEnv.GetStaticMethodID (class_ref, "writeMap", "(Ljava/util/Map;Ljava/io/ByteArrayOutputStream;)V");
			// JavaDictionary.ToLocalJniHandle gives a local Java map reference for the managed
			// dictionary, released once the call ends.
			IntPtr native_map = global::Android.Runtime.JavaDictionary.ToLocalJniHandle (map);
			try {
				JNIEnv.CallStaticVoidMethod  (class_ref, id_writeMap_Ljava_util_Map_Ljava_io_ByteArrayOutputStream_, new JValue (native_map), new JValue (@out));
			} finally {
				JNIEnv.DeleteLocalRef (native_map);
			}
		}

		static IntPtr id_writeMemorable_Lcom_vungle_warren_persistence_Memorable_Ljava_io_ByteArrayOutputStream_;
		[global::Android.Runtime.Register ("writeMemorable", "(Lcom/vungle/warren/persistence/Memorable;Ljava/io/ByteArrayOutputStream;)V", "")]
		[global::Java.Interop.JavaTypeParameters (new string [] {"T extends com.vungle.warren.persistence.Memorable"})]
		public unsafe static void WriteMemorable (global::Java.Lang.Object memorable, global::Java.IO.ByteArrayOutputStream @out)
		{
			if (id_writeMemorable_Lcom_vungle_warren_persistence_Memorable_Ljava_io_ByteArrayOutputStream_ == IntPtr.Zero)
				id_writeMemorable_Lcom_vungle_warren_persistence_Memorable_Ljava_io_ByteArrayOutputStream_ = JNIEnv.GetStaticMethodID (class_ref, "writeMemorable", "(Lcom/vungle/warren/persistence/Memorable;Ljava/io/ByteArrayOutputStream;)V");
			// A separate local reference to the Memorable is made for the call and then deleted,
			// so the wrapper passed in keeps its own reference.
			IntPtr native_memorable = JNIEnv.ToLocalJniHandle (memorable);
			try {
				JNIEnv.CallStaticVoidMethod  (class_ref, id_writeMemorable_Lcom_vungle_warren_persistence_Memorable_Ljava_io_ByteArrayOutputStream_, new JValue (native_memorable), new JValue (@out));
			} finally {
				JNIEnv.DeleteLocalRef (native_memorable);
			}
		}

		static IntPtr id_writeString_Ljava_lang_String_Ljava_io_ByteArrayOutputStream_;
		[Obsolete ("deprecated")]
		[global::Android.Runtime.Register ("writeString", "(Ljava/lang/String;Ljava/io/ByteArrayOutputStream;)V", "")]
		public unsafe static void WriteString (string s, global::Java.IO.ByteArrayOutputStream @out)
		{
			if (id_writeString_Ljava_lang_String_Ljava_io_ByteArrayOutputStream_ == IntPtr.Zero)
				id_writeString_Ljava_lang_String_Ljava_io_ByteArrayOutputStream_ = JNIEnv.GetStaticMethodID (class_ref, "writeString", "(Ljava/lang/String;Ljava/io/ByteArrayOutputStream;)V");
			// NewString copies s into a new Java string, whose local reference is deleted once the
			// write returns or fails.
			IntPtr native_s = JNIEnv.NewString (s);
			try {
				JNIEnv.CallStaticVoidMethod  (class_ref, id_writeString_Ljava_lang_String_Ljava_io_ByteArrayOutputStream_, new JValue (native_s), new JValue (@out));
			} finally {
				JNIEnv.DeleteLocalRef (native_s);
			}
		}

		static IntPtr id_writeStringArray_arrayLjava_lang_String_Ljava_io_ByteArrayOutputStream_;
		[global::Android.Runtime.Register ("writeStringArray", "([Ljava/lang/String;Ljava/io/ByteArrayOutputStream;)V", "")]
		public unsafe static void WriteStringArray (string[] strings, global::Java.IO.ByteArrayOutputStream @out)
		{
			if (id_writeStringArray_arrayLjava_lang_String_Ljava_io_ByteArrayOutputStream_ == IntPtr.Zero)
				id_writeStringArray_arrayLjava_lang_String_Ljava_io_ByteArrayOutputStream_ = JNIEnv.GetStaticMethodID (class_ref, "writeStringArray", "([Ljava/lang/String;Ljava/io/ByteArrayOutputStream;)V");
			// A Java String[] is built from the managed array, and the later CopyArray writes its
			// elements back into strings.
			IntPtr native_strings = JNIEnv.NewArray (strings);
			try {
				JNIEnv.CallStaticVoidMethod  (class_ref, id_writeStringArray_arrayLjava_lang_String_Ljava_io_ByteArrayOutputStream_, new JValue (native_strings), new JValue (@out));
			} finally {
				// When strings is null, both the copy-back and the delete are skipped.
				if (strings != null) {
					JNIEnv.CopyArray (native_strings, strings);
					JNIEnv.DeleteLocalRef (native_strings);
				}
			}
		}

		static IntPtr id_writeStringMap_Ljava_util_Map_Ljava_io_ByteArrayOutputStream_;
		[global::Android.Runtime.Register ("writeStringMap", "(Ljava/util/Map;Ljava/io/ByteArrayOutputStream;)V", "")]
		public unsafe static void WriteStringMap (global::System.Collections.Generic.IDictionary<string, string> map, global::Java.IO.ByteArrayOutputStream @out)
		{
			if (id_writeStringMap_Ljava_util_Map_Ljava_io_ByteArrayOutputStream_ == IntPtr.Zero)
				id_writeStringMap_Ljava_util_Map_Ljava_io_ByteArrayOutputStream_ = JNIEnv.GetStaticMethodID (class_ref, "writeStringMap", "(Ljava/util/Map;Ljava/io/ByteArrayOutputStream;)V");
			// Same steps as WriteMap, but with the map typed to string keys and values.
			IntPtr native_map = global::Android.Runtime.JavaDictionary<string, string>.ToLocalJniHandle (map);
			try {
				JNIEnv.CallStaticVoidMethod  (class_ref, id_writeStringMap_Ljava_util_Map_Ljava_io_ByteArrayOutputStream_, new JValue (native_map), new JValue (@out));
			} finally {
				JNIEnv.DeleteLocalRef (native_map);
			}
		}

	}
}
#pragma warning restore 1591
