/*
 * Wraps a Java object implementing IPurchasingAdapter so managed code can call its onPurchase and
 * retrieveProducts methods. It also supplies static n_ callbacks through which Java calls reach a
 * managed implementation. Construction checks the object's type and holds a global reference to
 * its class. Each managed call looks up its JNI method ID from that reference on first use,
 * converts its arguments to JNI values and frees the local references it created. Dispose releases
 * the class reference, and each Get...Handler method builds and caches the delegate for its
 * callback.
 */
using System;

namespace Com.Unity3d.Services.Purchasing.Core {
	[global::Android.Runtime.Register ("com/unity3d/services/purchasing/core/IPurchasingAdapter", DoNotGenerateAcw=true)]
	internal class IPurchasingAdapterInvoker : global::Java.Lang.Object, global::Com.Unity3d.Services.Purchasing.Core.IPurchasingAdapter {

		/// <summary>
		/// Peer metadata for the Java interface; its class handle, read through java_class_ref, is
		/// what Validate checks instances against.
		/// </summary>
		internal static readonly global::Java.Interop.JniPeerMembers _members = new global::Java.Interop.JniPeerMembers ("com/unity3d/services/purchasing/core/IPurchasingAdapter", typeof (IPurchasingAdapterInvoker));

		static IntPtr java_class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Global reference to the wrapped object's own class, set in the constructor and used for
		/// every method ID lookup; deleted and zeroed in Dispose.
		/// </summary>
		IntPtr class_ref;

		public static new IPurchasingAdapter GetObject (IntPtr handle, global::Android.Runtime.JniHandleOwnership transfer)
		{
			return global::Java.Lang.Object.GetObject<IPurchasingAdapter> (handle, transfer);
		}

		/// <summary>
		/// Evaluated inside the base constructor call, so an incompatible handle raises
		/// InvalidCastException naming the object's actual Java class before the wrapper takes the
		/// handle.
		/// </summary>
		static IntPtr Validate (IntPtr handle)
		{
			if (!global::Android.Runtime.JNIEnv.IsInstanceOf (handle, java_class_ref))
				throw new InvalidCastException (string.Format ("Unable to convert instance of type '{0}' to type '{1}'.",
						global::Android.Runtime.JNIEnv.GetClassNameFromInstance (handle), "com.unity3d.services.purchasing.core.IPurchasingAdapter"));
			return handle;
		}

		/// <summary>
		/// Frees the class global reference, zeroes it so a second call skips the delete, then lets
		/// the base class release the object handle.
		/// </summary>
		protected override void Dispose (bool disposing)
		{
			if (this.class_ref != IntPtr.Zero)
				global::Android.Runtime.JNIEnv.DeleteGlobalRef (this.class_ref);
			this.class_ref = IntPtr.Zero;
			base.Dispose (disposing);
		}

		/// <summary>
		/// The class reference is made global so it outlives the JNI local frame; the temporary
		/// local reference is deleted straight away.
		/// </summary>
		public IPurchasingAdapterInvoker (IntPtr handle, global::Android.Runtime.JniHandleOwnership transfer) : base (Validate (handle), transfer)
		{
			IntPtr local_ref = global::Android.Runtime.JNIEnv.GetObjectClass (Handle);
			class_ref = global::Android.Runtime.JNIEnv.NewGlobalRef (local_ref);
			global::Android.Runtime.JNIEnv.DeleteLocalRef (local_ref);
		}

		static Delegate cb_onPurchase_Ljava_lang_String_Lcom_unity3d_services_purchasing_core_ITransactionListener_Ljava_util_Map_;
#pragma warning disable 0169
		/// <summary>
		/// The first call wraps n_OnPurchase in a delegate and caches it statically; later calls
		/// return the cached delegate.
		/// </summary>
		static Delegate GetOnPurchase_Ljava_lang_String_Lcom_unity3d_services_purchasing_core_ITransactionListener_Ljava_util_Map_Handler ()
		{
			if (cb_onPurchase_Ljava_lang_String_Lcom_unity3d_services_purchasing_core_ITransactionListener_Ljava_util_Map_ == null)
				cb_onPurchase_Ljava_lang_String_Lcom_unity3d_services_purchasing_core_ITransactionListener_Ljava_util_Map_ = global::Android.Runtime.JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr, IntPtr, IntPtr>) n_OnPurchase_Ljava_lang_String_Lcom_unity3d_services_purchasing_core_ITransactionListener_Ljava_util_Map_);
			return cb_onPurchase_Ljava_lang_String_Lcom_unity3d_services_purchasing_core_ITransactionListener_Ljava_util_Map_;
		}

		/// <summary>
		/// Converts each incoming handle without taking ownership: the key becomes a managed
		/// string, the listener a managed wrapper, and the map an IDictionary.
		/// </summary>
		static void n_OnPurchase_Ljava_lang_String_Lcom_unity3d_services_purchasing_core_ITransactionListener_Ljava_util_Map_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, IntPtr native_p1, IntPtr native_p2)
		{
			IPurchasingAdapter __this = global::Java.Lang.Object.GetObject<IPurchasingAdapter> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer);
			string p0 = global::Android.Runtime.JNIEnv.GetString (native_p0, global::Android.Runtime.JniHandleOwnership.DoNotTransfer);
			global::Com.Unity3d.Services.Purchasing.Core.ITransactionListener p1 = global::Java.Lang.Object.GetObject<global::Com.Unity3d.Services.Purchasing.Core.ITransactionListener> (native_p1, global::Android.Runtime.JniHandleOwnership.DoNotTransfer);
			global::System.Collections.Generic.IDictionary<string, global::Java.Lang.Object> p2 = global::Android.Runtime.JavaDictionary<string, global::Java.Lang.Object>.FromJniHandle (native_p2, global::Android.Runtime.JniHandleOwnership.DoNotTransfer);
			__this.OnPurchase (p0, p1, p2);
		}
#pragma warning restore 0169

		IntPtr id_onPurchase_Ljava_lang_String_Lcom_unity3d_services_purchasing_core_ITransactionListener_Ljava_util_Map_;
		public unsafe void OnPurchase (string p0, global::Com.Unity3d.Services.Purchasing.Core.ITransactionListener p1, global::System.Collections.Generic.IDictionary<string, global::Java.Lang.Object> p2)
		{
			// The method ID is cached per instance after the first lookup; the signature string
			// must match the Java declaration exactly or no method is found.
			if (id_onPurchase_Ljava_lang_String_Lcom_unity3d_services_purchasing_core_ITransactionListener_Ljava_util_Map_ == IntPtr.Zero)
				id_onPurchase_Ljava_lang_String_Lcom_unity3d_services_purchasing_core_ITransactionListener_Ljava_util_Map_ = global::Android.Runtime.JNIEnv.GetMethodID (class_ref, "onPurchase", "(Ljava/lang/String;Lcom/unity3d/services/purchasing/core/ITransactionListener;Ljava/util/Map;)V");
			// The string and the map become new local references, both released after the call;
			// the listener contributes its existing handle, or a null reference when absent.
			IntPtr native_p0 = global::Android.Runtime.JNIEnv.NewString (p0);
			IntPtr native_p2 = global::Android.Runtime.JavaDictionary<string, global::Java.Lang.Object>.ToLocalJniHandle (p2);
			global::Android.Runtime.JValue* __args = stackalloc global::Android.Runtime.JValue [3];
			__args [0] = new global::Android.Runtime.JValue (native_p0);
			__args [1] = new global::Android.Runtime.JValue (p1 == null ? IntPtr.Zero : ((global::Java.Lang.Object) p1).Handle);
			__args [2] = new global::Android.Runtime.JValue (native_p2);
			global::Android.Runtime.JNIEnv.CallVoidMethod  (Handle, id_onPurchase_Ljava_lang_String_Lcom_unity3d_services_purchasing_core_ITransactionListener_Ljava_util_Map_, __args);
			global::Android.Runtime.JNIEnv.DeleteLocalRef (native_p0);
			global::Android.Runtime.JNIEnv.DeleteLocalRef (native_p2);
		}

		static Delegate cb_retrieveProducts_Lcom_unity3d_services_purchasing_core_IRetrieveProductsListener_;
#pragma warning disable 0169
		/// <summary>
		/// Same lazy caching as the onPurchase handler, for the single-argument retrieveProducts
		/// callback.
		/// </summary>
		static Delegate GetRetrieveProducts_Lcom_unity3d_services_purchasing_core_IRetrieveProductsListener_Handler ()
		{
			if (cb_retrieveProducts_Lcom_unity3d_services_purchasing_core_IRetrieveProductsListener_ == null)
				cb_retrieveProducts_Lcom_unity3d_services_purchasing_core_IRetrieveProductsListener_ = global::Android.Runtime.JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_RetrieveProducts_Lcom_unity3d_services_purchasing_core_IRetrieveProductsListener_);
			return cb_retrieveProducts_Lcom_unity3d_services_purchasing_core_IRetrieveProductsListener_;
		}

		/// <summary>
		/// Looks up managed wrappers for both handles without taking ownership, then calls
		/// RetrieveProducts on the managed implementation.
		/// </summary>
		static void n_RetrieveProducts_Lcom_unity3d_services_purchasing_core_IRetrieveProductsListener_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			IPurchasingAdapter __this = global::Java.Lang.Object.GetObject<IPurchasingAdapter> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer);
			global::Com.Unity3d.Services.Purchasing.Core.IRetrieveProductsListener p0 = global::Java.Lang.Object.GetObject<global::Com.Unity3d.Services.Purchasing.Core.IRetrieveProductsListener> (native_p0, global::Android.Runtime.JniHandleOwnership.DoNotTransfer);
			__this.RetrieveProducts (p0);
		}
#pragma warning restore 0169

		IntPtr id_retrieveProducts_Lcom_unity3d_services_purchasing_core_IRetrieveProductsListener_;
		public unsafe void RetrieveProducts (global::Com.Unity3d.Services.Purchasing.Core.IRetrieveProductsListener p0)
		{
			// No local reference is created here, since the only argument is an existing Java
			// object handle, so nothing needs deleting after the call.
			if (id_retrieveProducts_Lcom_unity3d_services_purchasing_core_IRetrieveProductsListener_ == IntPtr.Zero)
				id_retrieveProducts_Lcom_unity3d_services_purchasing_core_IRetrieveProductsListener_ = global::Android.Runtime.JNIEnv.GetMethodID (class_ref, "retrieveProducts", "(Lcom/unity3d/services/purchasing/core/IRetrieveProductsListener;)V");
			global::Android.Runtime.JValue* __args = stackalloc global::Android.Runtime.JValue [1];
			__args [0] = new global::Android.Runtime.JValue (p0 == null ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
			global::Android.Runtime.JNIEnv.CallVoidMethod  (Handle, id_retrieveProducts_Lcom_unity3d_services_purchasing_core_IRetrieveProductsListener_, __args);
		}

	}
}
