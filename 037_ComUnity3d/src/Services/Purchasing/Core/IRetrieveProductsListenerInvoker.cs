/*
 * Wraps a Java IRetrieveProductsListener so managed code can deliver a product list to it, and
 * provides n_OnProductsRetrieved so a Java call can reach a managed listener. The constructor
 * validates the handle and keeps a global reference to the object's class. OnProductsRetrieved
 * resolves its method ID from that reference on first use, and Dispose deletes the reference.
 */
using System;

namespace Com.Unity3d.Services.Purchasing.Core {
	[global::Android.Runtime.Register ("com/unity3d/services/purchasing/core/IRetrieveProductsListener", DoNotGenerateAcw=true)]
	internal class IRetrieveProductsListenerInvoker : global::Java.Lang.Object, global::Com.Unity3d.Services.Purchasing.Core.IRetrieveProductsListener {

		/// <summary>
		/// Metadata for the Java interface; Validate compares incoming objects against its class
		/// handle.
		/// </summary>
		internal static readonly global::Java.Interop.JniPeerMembers _members = new global::Java.Interop.JniPeerMembers ("com/unity3d/services/purchasing/core/IRetrieveProductsListener", typeof (IRetrieveProductsListenerInvoker));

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
		/// Per-instance global class reference; ThresholdClass returns it, and it is zero once
		/// disposed.
		/// </summary>
		IntPtr class_ref;

		public static new IRetrieveProductsListener GetObject (IntPtr handle, global::Android.Runtime.JniHandleOwnership transfer)
		{
			return global::Java.Lang.Object.GetObject<IRetrieveProductsListener> (handle, transfer);
		}

		/// <summary>
		/// Called before the base constructor stores the handle, so a non-matching object throws
		/// InvalidCastException and no wrapper is created.
		/// </summary>
		static IntPtr Validate (IntPtr handle)
		{
			if (!global::Android.Runtime.JNIEnv.IsInstanceOf (handle, java_class_ref))
				throw new InvalidCastException (string.Format ("Unable to convert instance of type '{0}' to type '{1}'.",
						global::Android.Runtime.JNIEnv.GetClassNameFromInstance (handle), "com.unity3d.services.purchasing.core.IRetrieveProductsListener"));
			return handle;
		}

		protected override void Dispose (bool disposing)
		{
			if (this.class_ref != IntPtr.Zero)
				global::Android.Runtime.JNIEnv.DeleteGlobalRef (this.class_ref);
			this.class_ref = IntPtr.Zero;
			base.Dispose (disposing);
		}

		/// <summary>
		/// GetObjectClass yields a local reference; a global copy is kept and the local deleted so
		/// the field stays valid across calls.
		/// </summary>
		public IRetrieveProductsListenerInvoker (IntPtr handle, global::Android.Runtime.JniHandleOwnership transfer) : base (Validate (handle), transfer)
		{
			IntPtr local_ref = global::Android.Runtime.JNIEnv.GetObjectClass (Handle);
			class_ref = global::Android.Runtime.JNIEnv.NewGlobalRef (local_ref);
			global::Android.Runtime.JNIEnv.DeleteLocalRef (local_ref);
		}

		static Delegate cb_onProductsRetrieved_Ljava_util_List_;
#pragma warning disable 0169
		/// <summary>
		/// Wraps n_OnProductsRetrieved once and caches the delegate in the static field.
		/// </summary>
		static Delegate GetOnProductsRetrieved_Ljava_util_List_Handler ()
		{
			if (cb_onProductsRetrieved_Ljava_util_List_ == null)
				cb_onProductsRetrieved_Ljava_util_List_ = global::Android.Runtime.JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_OnProductsRetrieved_Ljava_util_List_);
			return cb_onProductsRetrieved_Ljava_util_List_;
		}

		static void n_OnProductsRetrieved_Ljava_util_List_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			IRetrieveProductsListener __this = global::Java.Lang.Object.GetObject<IRetrieveProductsListener> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer);
			// The Java list is converted under DoNotTransfer, so the caller keeps ownership of the
			// list handle.
			global::System.Collections.Generic.IList<global::Com.Unity3d.Services.Purchasing.Core.Product> p0 = global::Android.Runtime.JavaList<global::Com.Unity3d.Services.Purchasing.Core.Product>.FromJniHandle (native_p0, global::Android.Runtime.JniHandleOwnership.DoNotTransfer);
			__this.OnProductsRetrieved (p0);
		}
#pragma warning restore 0169

		IntPtr id_onProductsRetrieved_Ljava_util_List_;
		public unsafe void OnProductsRetrieved (global::System.Collections.Generic.IList<global::Com.Unity3d.Services.Purchasing.Core.Product> p0)
		{
			// Looked up lazily from class_ref; zero means the ID has not been resolved yet.
			if (id_onProductsRetrieved_Ljava_util_List_ == IntPtr.Zero)
				id_onProductsRetrieved_Ljava_util_List_ = global::Android.Runtime.JNIEnv.GetMethodID (class_ref, "onProductsRetrieved", "(Ljava/util/List;)V");
			// The managed list becomes a local Java list handle, deleted after the call so local
			// references do not accumulate across repeated calls.
			IntPtr native_p0 = global::Android.Runtime.JavaList<global::Com.Unity3d.Services.Purchasing.Core.Product>.ToLocalJniHandle (p0);
			global::Android.Runtime.JValue* __args = stackalloc global::Android.Runtime.JValue [1];
			__args [0] = new global::Android.Runtime.JValue (native_p0);
			global::Android.Runtime.JNIEnv.CallVoidMethod  (Handle, id_onProductsRetrieved_Ljava_util_List_, __args);
			global::Android.Runtime.JNIEnv.DeleteLocalRef (native_p0);
		}

	}
}
