/*
 * Lets managed code call a Java object that implements com/facebook/FacebookCallback, and lets
 * Java call back into a managed implementation. The constructor checks the handle's type and keeps
 * the object's runtime class as a global reference. OnCancel, OnError and OnSuccess each look up
 * their method ID on that class once per instance and invoke it through JNI. The static n_ methods
 * run the other way: Java enters them with raw handles, they wrap the handles as managed peers and
 * forward to the interface method, and each Get...Handler builds and caches the delegate for its
 * n_ method.
 */
using System;
using Android.Runtime;
using Com.Facebook;
using Java.Interop;
using Java.Lang;


namespace Com.Facebook {
	[global::Android.Runtime.Register ("com/facebook/FacebookCallback", DoNotGenerateAcw=true)]
	internal class IFacebookCallbackInvoker : Java.Lang.Object, IFacebookCallback {

		/// <summary>
		/// Class handle for the interface type itself, taken from _members, which Validate tests
		/// instances against.
		/// </summary>
		static IntPtr java_class_ref {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		/// <summary>
		/// Global reference to the wrapped object's concrete class, owned by this instance and
		/// released in Dispose; every method ID below is resolved against it.
		/// </summary>
		IntPtr class_ref;

		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		public static new IFacebookCallback GetObject (IntPtr handle, JniHandleOwnership transfer)
		{
			return global::Java.Lang.Object.GetObject<IFacebookCallback> (handle, transfer);
		}

		/// <summary>
		/// Runs as the base constructor argument, so a handle whose object does not implement the
		/// interface is rejected with InvalidCastException before any peer is set up.
		/// </summary>
		static IntPtr Validate (IntPtr handle)
		{
			if (!JNIEnv.IsInstanceOf (handle, java_class_ref))
				throw new InvalidCastException (string.Format ("Unable to convert instance of type '{0}' to type '{1}'.",
					JNIEnv.GetClassNameFromInstance (handle), "com.facebook.FacebookCallback"));
			return handle;
		}

		protected override void Dispose (bool disposing)
		{
			// Zeroing after deletion makes a second Dispose skip the delete instead of freeing the
			// same global reference twice.
			if (this.class_ref != IntPtr.Zero)
				JNIEnv.DeleteGlobalRef (this.class_ref);
			this.class_ref = IntPtr.Zero;
			base.Dispose (disposing);
		}

		public IFacebookCallbackInvoker (IntPtr handle, JniHandleOwnership transfer) : base (Validate (handle), transfer)
		{
			// GetObjectClass returns a local reference valid only in the current native frame, so
			// a global copy is kept and the local one is freed at once.
			IntPtr local_ref  = JNIEnv.GetObjectClass (Handle);
			this.class_ref = JNIEnv.NewGlobalRef (local_ref);
			JNIEnv.DeleteLocalRef (local_ref);
		}
		static Delegate cb_onCancel;
		
		/// <summary>
		/// Java calls this with a borrowed receiver handle; DoNotTransfer leaves its ownership with
		/// the caller.
		/// </summary>
		static void n_OnCancel (IntPtr jnienv, IntPtr native__this)
		{
			global::Java.Lang.Object.GetObject<global::Com.Facebook.IFacebookCallback> (jnienv, native__this, JniHandleOwnership.DoNotTransfer).OnCancel ();
		}

		static Delegate GetOnCancelHandler ()
		{
			// Created on first request only and then reused from the static field.
			if (cb_onCancel == null)
				cb_onCancel = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_V) n_OnCancel);
			return cb_onCancel;
		}

		IntPtr id_onCancel;
		public void OnCancel ()
		{
			// Resolved lazily and cached per instance; zero means the ID has not been looked up
			// yet.
			if (id_onCancel == IntPtr.Zero)
				id_onCancel = JNIEnv.GetMethodID (class_ref, "onCancel", "()V");
			JNIEnv.CallVoidMethod  (Handle, id_onCancel);
		}

		static Delegate cb_onError_Lcom_facebook_FacebookException_;
#pragma warning disable 0169
		static Delegate GetOnError_Lcom_facebook_FacebookException_Handler ()
		{
			if (cb_onError_Lcom_facebook_FacebookException_ == null)
				cb_onError_Lcom_facebook_FacebookException_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_V) n_OnError_Lcom_facebook_FacebookException_);
			return cb_onError_Lcom_facebook_FacebookException_;
		}

		static void n_OnError_Lcom_facebook_FacebookException_ (IntPtr jnienv, IntPtr native__this, IntPtr native_error)
		{
			global::Com.Facebook.IFacebookCallback __this = global::Java.Lang.Object.GetObject<global::Com.Facebook.IFacebookCallback> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// The error handle is borrowed from the Java caller, so it is wrapped without taking
			// ownership.
			global::Com.Facebook.FacebookException error = global::Java.Lang.Object.GetObject<global::Com.Facebook.FacebookException> (native_error, JniHandleOwnership.DoNotTransfer);
			__this.OnError (error);
		}
#pragma warning restore 0169

		IntPtr id_onError_Lcom_facebook_FacebookException_;
		public unsafe void OnError (global::Com.Facebook.FacebookException error)
		{
			if (id_onError_Lcom_facebook_FacebookException_ == IntPtr.Zero)
				id_onError_Lcom_facebook_FacebookException_ = JNIEnv.GetMethodID (class_ref, "onError", "(Lcom/facebook/FacebookException;)V");
			// One-slot argument block on the stack; a null error is sent as a zero handle, which
			// Java sees as null.
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (error == null ? IntPtr.Zero : ((global::Java.Lang.Throwable) error).Handle);
			JNIEnv.CallVoidMethod  (Handle, id_onError_Lcom_facebook_FacebookException_, __args);
		}

		static Delegate cb_onSuccess_Ljava_lang_Object_;
#pragma warning disable 0169
		static Delegate GetOnSuccess_Ljava_lang_Object_Handler ()
		{
			if (cb_onSuccess_Ljava_lang_Object_ == null)
				cb_onSuccess_Ljava_lang_Object_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_V) n_OnSuccess_Ljava_lang_Object_);
			return cb_onSuccess_Ljava_lang_Object_;
		}

		static void n_OnSuccess_Ljava_lang_Object_ (IntPtr jnienv, IntPtr native__this, IntPtr native_result)
		{
			global::Com.Facebook.IFacebookCallback __this = global::Java.Lang.Object.GetObject<global::Com.Facebook.IFacebookCallback> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Java.Lang.Object result = global::Java.Lang.Object.GetObject<global::Java.Lang.Object> (native_result, JniHandleOwnership.DoNotTransfer);
			__this.OnSuccess (result);
		}
#pragma warning restore 0169

		IntPtr id_onSuccess_Ljava_lang_Object_;
		public unsafe void OnSuccess (global::Java.Lang.Object result)
		{
			if (id_onSuccess_Ljava_lang_Object_ == IntPtr.Zero)
				id_onSuccess_Ljava_lang_Object_ = JNIEnv.GetMethodID (class_ref, "onSuccess", "(Ljava/lang/Object;)V");
			// A new local reference is made for the argument and deleted after the call returns,
			// so repeated calls do not pile up local references.
			IntPtr native_result = JNIEnv.ToLocalJniHandle (result);
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (native_result);
			JNIEnv.CallVoidMethod  (Handle, id_onSuccess_Ljava_lang_Object_, __args);
			JNIEnv.DeleteLocalRef (native_result);
		}
		/// <summary>
		/// Binds the Java type name to this class; java_class_ref, ThresholdType and JniPeerMembers
		/// all read from it.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("com/facebook/FacebookCallback", typeof (IFacebookCallbackInvoker));

		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}
	}

}
