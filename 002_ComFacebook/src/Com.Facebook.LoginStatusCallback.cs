/*
 * Bridges a Java object implementing com/facebook/LoginStatusCallback, which reports a completed
 * access token, an error or a failure. Managed calls to OnCompleted, OnError and OnFailure become
 * JNI calls on the object. Each method ID is looked up once against the object's runtime class,
 * whose global reference is held from construction to Dispose. Calls arriving from Java take the
 * opposite path through the static n_ methods, which wrap the raw handles as managed peers and
 * forward to the interface, using delegates that the Get...Handler methods build once and cache.
 */
using System;
using Android.Runtime;
using Com.Facebook;
using Java.Interop;
using Java.Lang;


namespace Com.Facebook {
	[global::Android.Runtime.Register ("com/facebook/LoginStatusCallback", DoNotGenerateAcw=true)]
	internal class ILoginStatusCallbackInvoker : Java.Lang.Object, ILoginStatusCallback {

		static IntPtr java_class_ref {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		/// <summary>
		/// Global reference owned by this instance; Dispose frees it and zeroes the field.
		/// </summary>
		IntPtr class_ref;

		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		public static new ILoginStatusCallback GetObject (IntPtr handle, JniHandleOwnership transfer)
		{
			return global::Java.Lang.Object.GetObject<ILoginStatusCallback> (handle, transfer);
		}

		static IntPtr Validate (IntPtr handle)
		{
			// Runs before the base constructor body, so the wrapper is never built around an
			// object that is not a LoginStatusCallback.
			if (!JNIEnv.IsInstanceOf (handle, java_class_ref))
				throw new InvalidCastException (string.Format ("Unable to convert instance of type '{0}' to type '{1}'.",
					JNIEnv.GetClassNameFromInstance (handle), "com.facebook.LoginStatusCallback"));
			return handle;
		}

		protected override void Dispose (bool disposing)
		{
			if (this.class_ref != IntPtr.Zero)
				JNIEnv.DeleteGlobalRef (this.class_ref);
			this.class_ref = IntPtr.Zero;
			base.Dispose (disposing);
		}

		public ILoginStatusCallbackInvoker (IntPtr handle, JniHandleOwnership transfer) : base (Validate (handle), transfer)
		{
			// The local class reference is promoted to global, then freed so it does not count
			// against the frame's local reference table.
			IntPtr local_ref  = JNIEnv.GetObjectClass (Handle);
			this.class_ref = JNIEnv.NewGlobalRef (local_ref);
			JNIEnv.DeleteLocalRef (local_ref);
		}
		static Delegate cb_onCompleted_Lcom_facebook_AccessToken_;
#pragma warning disable 0169
		static Delegate GetOnCompleted_Lcom_facebook_AccessToken_Handler ()
		{
			if (cb_onCompleted_Lcom_facebook_AccessToken_ == null)
				cb_onCompleted_Lcom_facebook_AccessToken_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_V) n_OnCompleted_Lcom_facebook_AccessToken_);
			return cb_onCompleted_Lcom_facebook_AccessToken_;
		}

		static void n_OnCompleted_Lcom_facebook_AccessToken_ (IntPtr jnienv, IntPtr native__this, IntPtr native_accessToken)
		{
			global::Com.Facebook.ILoginStatusCallback __this = global::Java.Lang.Object.GetObject<global::Com.Facebook.ILoginStatusCallback> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// The token handle is borrowed from the Java caller, hence DoNotTransfer.
			global::Com.Facebook.AccessToken accessToken = global::Java.Lang.Object.GetObject<global::Com.Facebook.AccessToken> (native_accessToken, JniHandleOwnership.DoNotTransfer);
			__this.OnCompleted (accessToken);
		}
#pragma warning restore 0169

		IntPtr id_onCompleted_Lcom_facebook_AccessToken_;
		public unsafe void OnCompleted (global::Com.Facebook.AccessToken accessToken)
		{
			if (id_onCompleted_Lcom_facebook_AccessToken_ == IntPtr.Zero)
				id_onCompleted_Lcom_facebook_AccessToken_ = JNIEnv.GetMethodID (class_ref, "onCompleted", "(Lcom/facebook/AccessToken;)V");
			JValue* __args = stackalloc JValue [1];
			// Passes the token's existing handle directly; null becomes a zero handle, which Java
			// sees as null, and no local reference needs deleting.
			__args [0] = new JValue (accessToken == null ? IntPtr.Zero : ((global::Java.Lang.Object) accessToken).Handle);
			JNIEnv.CallVoidMethod  (Handle, id_onCompleted_Lcom_facebook_AccessToken_, __args);
		}

		static Delegate cb_onError_Ljava_lang_Exception_;
#pragma warning disable 0169
		static Delegate GetOnError_Ljava_lang_Exception_Handler ()
		{
			if (cb_onError_Ljava_lang_Exception_ == null)
				cb_onError_Ljava_lang_Exception_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_V) n_OnError_Ljava_lang_Exception_);
			return cb_onError_Ljava_lang_Exception_;
		}

		static void n_OnError_Ljava_lang_Exception_ (IntPtr jnienv, IntPtr native__this, IntPtr native_exception)
		{
			global::Com.Facebook.ILoginStatusCallback __this = global::Java.Lang.Object.GetObject<global::Com.Facebook.ILoginStatusCallback> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// Wrapped as a Java.Lang.Exception peer, matching the Ljava/lang/Exception; parameter
			// in the signature.
			global::Java.Lang.Exception exception = global::Java.Lang.Object.GetObject<global::Java.Lang.Exception> (native_exception, JniHandleOwnership.DoNotTransfer);
			__this.OnError (exception);
		}
#pragma warning restore 0169

		IntPtr id_onError_Ljava_lang_Exception_;
		public unsafe void OnError (global::Java.Lang.Exception exception)
		{
			if (id_onError_Ljava_lang_Exception_ == IntPtr.Zero)
				id_onError_Ljava_lang_Exception_ = JNIEnv.GetMethodID (class_ref, "onError", "(Ljava/lang/Exception;)V");
			JValue* __args = stackalloc JValue [1];
			// The exception goes over through its Throwable handle, with no extra reference
			// created or released.
			__args [0] = new JValue (exception == null ? IntPtr.Zero : ((global::Java.Lang.Throwable) exception).Handle);
			JNIEnv.CallVoidMethod  (Handle, id_onError_Ljava_lang_Exception_, __args);
		}

		static Delegate cb_onFailure;
		
		/// <summary>
		/// Takes no arguments beyond the JNI environment and receiver, so only the receiver is
		/// wrapped.
		/// </summary>
		static void n_OnFailure (IntPtr jnienv, IntPtr native__this)
		{
			global::Java.Lang.Object.GetObject<global::Com.Facebook.ILoginStatusCallback> (jnienv, native__this, JniHandleOwnership.DoNotTransfer).OnFailure ();
		}

		static Delegate GetOnFailureHandler ()
		{
			if (cb_onFailure == null)
				cb_onFailure = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_V) n_OnFailure);
			return cb_onFailure;
		}

		IntPtr id_onFailure;
		public void OnFailure ()
		{
			// ()V means no parameters and a void return; the ID is resolved on the first call and
			// reused.
			if (id_onFailure == IntPtr.Zero)
				id_onFailure = JNIEnv.GetMethodID (class_ref, "onFailure", "()V");
			JNIEnv.CallVoidMethod  (Handle, id_onFailure);
		}
		/// <summary>
		/// Binds the Java type name to this class; java_class_ref, ThresholdType and JniPeerMembers
		/// all read from it.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("com/facebook/LoginStatusCallback", typeof (ILoginStatusCallbackInvoker));

		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}
	}

}
