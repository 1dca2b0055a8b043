/*
 * Bridges the Java interface IUnityServicesListener in both directions. OnUnityServicesError calls
 * a Java object that implements it, and the static n_ callback carries a Java call into a managed
 * implementation. The constructor validates the handle and keeps a global reference to the
 * object's class. OnUnityServicesError resolves its JNI method ID from that reference once per
 * instance, and Dispose releases it. The Get...Handler method wraps the callback in a delegate and
 * caches it.
 */
using System;

namespace Com.Unity3d.Services {
	[Android.Runtime.Register ("com/unity3d/services/IUnityServicesListener", DoNotGenerateAcw=true)]
	internal class IUnityServicesListenerInvoker : Java.Lang.Object, IUnityServicesListener {

		internal static readonly Java.Interop.JniPeerMembers _members = new Java.Interop.JniPeerMembers ("com/unity3d/services/IUnityServicesListener", typeof (IUnityServicesListenerInvoker));

		static IntPtr java_class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		public override Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		protected override Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Global reference to the concrete class of the wrapped object, owned by this instance;
		/// zero after Dispose.
		/// </summary>
		IntPtr class_ref;

		public static new IUnityServicesListener GetObject (IntPtr handle, Android.Runtime.JniHandleOwnership transfer)
		{
			return Java.Lang.Object.GetObject<IUnityServicesListener> (handle, transfer);
		}

		/// <summary>
		/// Runs as the base constructor argument, so a handle whose object does not implement the
		/// interface throws InvalidCastException before any wrapper state exists.
		/// </summary>
		static IntPtr Validate (IntPtr handle)
		{
			if (!Android.Runtime.JNIEnv.IsInstanceOf (handle, java_class_ref))
				throw new InvalidCastException (string.Format ("Unable to convert instance of type '{0}' to type '{1}'.",
						Android.Runtime.JNIEnv.GetClassNameFromInstance (handle), "com.unity3d.services.IUnityServicesListener"));
			return handle;
		}

		protected override void Dispose (bool disposing)
		{
			// Resetting to zero after deleting means a repeated Dispose does not delete the same
			// global reference twice.
			if (this.class_ref != IntPtr.Zero)
				Android.Runtime.JNIEnv.DeleteGlobalRef (this.class_ref);
			this.class_ref = IntPtr.Zero;
			base.Dispose (disposing);
		}

		public IUnityServicesListenerInvoker (IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base (Validate (handle), transfer)
		{
			// The local class reference from GetObjectClass is only valid in the current JNI
			// frame, so it is promoted to a global one and the local is freed at once.
			IntPtr local_ref = Android.Runtime.JNIEnv.GetObjectClass (Handle);
			class_ref = Android.Runtime.JNIEnv.NewGlobalRef (local_ref);
			Android.Runtime.JNIEnv.DeleteLocalRef (local_ref);
		}

		static Delegate cb_onUnityServicesError_Lcom_unity3d_services_UnityServices_UnityServicesError_Ljava_lang_String_;
#pragma warning disable 0169
		/// <summary>
		/// Creates the wrapped delegate on first request and keeps it in the static field, so every
		/// later request returns the same delegate.
		/// </summary>
		static Delegate GetOnUnityServicesError_Lcom_unity3d_services_UnityServices_UnityServicesError_Ljava_lang_String_Handler ()
		{
			if (cb_onUnityServicesError_Lcom_unity3d_services_UnityServices_UnityServicesError_Ljava_lang_String_ == null)
				cb_onUnityServicesError_Lcom_unity3d_services_UnityServices_UnityServicesError_Ljava_lang_String_ = Android.Runtime.JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr, IntPtr>) n_OnUnityServicesError_Lcom_unity3d_services_UnityServices_UnityServicesError_Ljava_lang_String_);
			return cb_onUnityServicesError_Lcom_unity3d_services_UnityServices_UnityServicesError_Ljava_lang_String_;
		}

		static void n_OnUnityServicesError_Lcom_unity3d_services_UnityServices_UnityServicesError_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, IntPtr native_p1)
		{
			// All three handles stay owned by the Java caller, hence DoNotTransfer; the Java
			// string is copied into a managed string.
			IUnityServicesListener __this = Java.Lang.Object.GetObject<IUnityServicesListener> (jnienv, native__this, Android.Runtime.JniHandleOwnership.DoNotTransfer);
			Com.Unity3d.Services.UnityServices.UnityServicesError p0 = Java.Lang.Object.GetObject< Com.Unity3d.Services.UnityServices.UnityServicesError> (native_p0, Android.Runtime.JniHandleOwnership.DoNotTransfer);
			string p1 = Android.Runtime.JNIEnv.GetString (native_p1, Android.Runtime.JniHandleOwnership.DoNotTransfer);
			__this.OnUnityServicesError (p0, p1);
		}
#pragma warning restore 0169

		IntPtr id_onUnityServicesError_Lcom_unity3d_services_UnityServices_UnityServicesError_Ljava_lang_String_;
		public unsafe void OnUnityServicesError (Com.Unity3d.Services.UnityServices.UnityServicesError p0, string p1)
		{
			// The method ID is looked up from class_ref on the first call and reused; zero marks
			// it as not yet resolved.
			if (id_onUnityServicesError_Lcom_unity3d_services_UnityServices_UnityServicesError_Ljava_lang_String_ == IntPtr.Zero)
				id_onUnityServicesError_Lcom_unity3d_services_UnityServices_UnityServicesError_Ljava_lang_String_ = Android.Runtime.JNIEnv.GetMethodID (class_ref, "onUnityServicesError", "(Lcom/unity3d/services/UnityServices$UnityServicesError;Ljava/lang/String;)V");
			// p1 becomes a new local Java string that is freed after the call; p0 already has a
			// handle and passes it directly, or a null reference when p0 is null.
			IntPtr native_p1 = Android.Runtime.JNIEnv.NewString (p1);
			Android.Runtime.JValue* __args = stackalloc Android.Runtime.JValue [2];
			__args [0] = new Android.Runtime.JValue (p0 == null ? IntPtr.Zero : ((Java.Lang.Object) p0).Handle);
			__args [1] = new Android.Runtime.JValue (native_p1);
			Android.Runtime.JNIEnv.CallVoidMethod  (Handle, id_onUnityServicesError_Lcom_unity3d_services_UnityServices_UnityServicesError_Ljava_lang_String_, __args);
			Android.Runtime.JNIEnv.DeleteLocalRef (native_p1);
		}

	}
}
