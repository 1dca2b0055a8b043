/*
 * Wraps a Java object implementing com/facebook/FacebookDialog so managed code can ask whether
 * content can be shown, show it, and register callbacks, and routes Java calls on the interface
 * back to a managed implementation. The constructor validates the handle and keeps a global
 * reference to the object's runtime class. Each public method resolves its method ID against that
 * class on first use, puts its arguments into a stack-allocated JValue block and calls through
 * JNI. The static n_ methods receive raw handles from Java, wrap each as a managed peer without
 * taking ownership, and forward to the matching interface method; the Get...Handler methods create
 * those delegates once and cache them in static fields.
 */
using System;
using Android.Runtime;
using Com.Facebook;
using Java.Interop;
using Java.Lang;


namespace Com.Facebook {
	[global::Android.Runtime.Register ("com/facebook/FacebookDialog", DoNotGenerateAcw=true)]
	internal class IFacebookDialogInvoker : Java.Lang.Object, IFacebookDialog {

		/// <summary>
		/// Interface class handle from _members, the target of the instance-of test in Validate.
		/// </summary>
		static IntPtr java_class_ref {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		/// <summary>
		/// Per-instance global reference to the concrete Java class; method lookups use it and
		/// Dispose releases it.
		/// </summary>
		IntPtr class_ref;

		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Hides the base GetObject so the result is typed as the interface; transfer decides who
		/// owns the handle afterwards.
		/// </summary>
		public static new IFacebookDialog GetObject (IntPtr handle, JniHandleOwnership transfer)
		{
			return global::Java.Lang.Object.GetObject<IFacebookDialog> (handle, transfer);
		}

		static IntPtr Validate (IntPtr handle)
		{
			// Evaluated as the base constructor argument, so a mismatched handle throws
			// InvalidCastException naming both the actual class and the interface before
			// construction goes any further.
			if (!JNIEnv.IsInstanceOf (handle, java_class_ref))
				throw new InvalidCastException (string.Format ("Unable to convert instance of type '{0}' to type '{1}'.",
					JNIEnv.GetClassNameFromInstance (handle), "com.facebook.FacebookDialog"));
			return handle;
		}

		protected override void Dispose (bool disposing)
		{
			// Releases the global class reference and zeroes it so repeated disposal does not
			// delete it twice; base disposal runs last.
			if (this.class_ref != IntPtr.Zero)
				JNIEnv.DeleteGlobalRef (this.class_ref);
			this.class_ref = IntPtr.Zero;
			base.Dispose (disposing);
		}

		public IFacebookDialogInvoker (IntPtr handle, JniHandleOwnership transfer) : base (Validate (handle), transfer)
		{
			// The class reference from GetObjectClass is local to the current JNI frame; promoting
			// it to global keeps it usable for later method lookups.
			IntPtr local_ref  = JNIEnv.GetObjectClass (Handle);
			this.class_ref = JNIEnv.NewGlobalRef (local_ref);
			JNIEnv.DeleteLocalRef (local_ref);
		}

		static Delegate cb_canShow_Ljava_lang_Object_;
#pragma warning disable 0169
		static Delegate GetCanShow_Ljava_lang_Object_Handler ()
		{
			if (cb_canShow_Ljava_lang_Object_ == null)
				cb_canShow_Ljava_lang_Object_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_Z) n_CanShow_Ljava_lang_Object_);
			return cb_canShow_Ljava_lang_Object_;
		}

		/// <summary>
		/// Both handles belong to the Java caller, so each is wrapped with DoNotTransfer; the
		/// managed bool result goes back to Java as the boolean return value.
		/// </summary>
		static bool n_CanShow_Ljava_lang_Object_ (IntPtr jnienv, IntPtr native__this, IntPtr native_content)
		{
			global::Com.Facebook.IFacebookDialog __this = global::Java.Lang.Object.GetObject<global::Com.Facebook.IFacebookDialog> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Java.Lang.Object content = global::Java.Lang.Object.GetObject<global::Java.Lang.Object> (native_content, JniHandleOwnership.DoNotTransfer);
			bool __ret = __this.CanShow (content);
			return __ret;
		}
#pragma warning restore 0169

		IntPtr id_canShow_Ljava_lang_Object_;
		public unsafe bool CanShow (global::Java.Lang.Object content)
		{
			// The signature (Ljava/lang/Object;)Z means one object parameter and a boolean return.
			if (id_canShow_Ljava_lang_Object_ == IntPtr.Zero)
				id_canShow_Ljava_lang_Object_ = JNIEnv.GetMethodID (class_ref, "canShow", "(Ljava/lang/Object;)Z");
			// A fresh local reference to the content is passed and released after the call, and
			// the result is read before that release and returned afterwards.
			IntPtr native_content = JNIEnv.ToLocalJniHandle (content);
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (native_content);
			bool __ret = JNIEnv.CallBooleanMethod  (Handle, id_canShow_Ljava_lang_Object_, __args);
			JNIEnv.DeleteLocalRef (native_content);
			return __ret;
		}

		static Delegate cb_registerCallback_Lcom_facebook_CallbackManager_Lcom_facebook_FacebookCallback_;
#pragma warning disable 0169
		static Delegate GetRegisterCallback_Lcom_facebook_CallbackManager_Lcom_facebook_FacebookCallback_Handler ()
		{
			if (cb_registerCallback_Lcom_facebook_CallbackManager_Lcom_facebook_FacebookCallback_ == null)
				cb_registerCallback_Lcom_facebook_CallbackManager_Lcom_facebook_FacebookCallback_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPLL_V) n_RegisterCallback_Lcom_facebook_CallbackManager_Lcom_facebook_FacebookCallback_);
			return cb_registerCallback_Lcom_facebook_CallbackManager_Lcom_facebook_FacebookCallback_;
		}

		static void n_RegisterCallback_Lcom_facebook_CallbackManager_Lcom_facebook_FacebookCallback_ (IntPtr jnienv, IntPtr native__this, IntPtr native_callbackManager, IntPtr native__callback)
		{
			global::Com.Facebook.IFacebookDialog __this = global::Java.Lang.Object.GetObject<global::Com.Facebook.IFacebookDialog> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// The manager and callback handles are borrowed from the Java caller and wrapped
			// without taking ownership, the same as the receiver.
			global::Com.Facebook.ICallbackManager callbackManager = global::Java.Lang.Object.GetObject<global::Com.Facebook.ICallbackManager> (native_callbackManager, JniHandleOwnership.DoNotTransfer);
			global::Com.Facebook.IFacebookCallback _callback = global::Java.Lang.Object.GetObject<global::Com.Facebook.IFacebookCallback> (native__callback, JniHandleOwnership.DoNotTransfer);
			__this.RegisterCallback (callbackManager, _callback);
		}
#pragma warning restore 0169

		IntPtr id_registerCallback_Lcom_facebook_CallbackManager_Lcom_facebook_FacebookCallback_;
		public unsafe void RegisterCallback (global::Com.Facebook.ICallbackManager callbackManager, global::Com.Facebook.IFacebookCallback callback)
		{
			// The two registerCallback overloads differ only in their JNI signatures; this one
			// takes two object parameters and no int.
			if (id_registerCallback_Lcom_facebook_CallbackManager_Lcom_facebook_FacebookCallback_ == IntPtr.Zero)
				id_registerCallback_Lcom_facebook_CallbackManager_Lcom_facebook_FacebookCallback_ = JNIEnv.GetMethodID (class_ref, "registerCallback", "(Lcom/facebook/CallbackManager;Lcom/facebook/FacebookCallback;)V");
			JValue* __args = stackalloc JValue [2];
			// Both arguments pass the existing peer handles directly, with no new local reference,
			// so nothing needs deleting after the call; null becomes a zero handle.
			__args [0] = new JValue (callbackManager == null ? IntPtr.Zero : ((global::Java.Lang.Object) callbackManager).Handle);
			__args [1] = new JValue (callback == null ? IntPtr.Zero : ((global::Java.Lang.Object) callback).Handle);
			JNIEnv.CallVoidMethod  (Handle, id_registerCallback_Lcom_facebook_CallbackManager_Lcom_facebook_FacebookCallback_, __args);
		}

		static Delegate cb_registerCallback_Lcom_facebook_CallbackManager_Lcom_facebook_FacebookCallback_I;
#pragma warning disable 0169
		static Delegate GetRegisterCallback_Lcom_facebook_CallbackManager_Lcom_facebook_FacebookCallback_IHandler ()
		{
			if (cb_registerCallback_Lcom_facebook_CallbackManager_Lcom_facebook_FacebookCallback_I == null)
				cb_registerCallback_Lcom_facebook_CallbackManager_Lcom_facebook_FacebookCallback_I = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPLLI_V) n_RegisterCallback_Lcom_facebook_CallbackManager_Lcom_facebook_FacebookCallback_I);
			return cb_registerCallback_Lcom_facebook_CallbackManager_Lcom_facebook_FacebookCallback_I;
		}

		/// <summary>
		/// requestCode arrives as a plain int and needs no wrapping, unlike the two object handles.
		/// </summary>
		static void n_RegisterCallback_Lcom_facebook_CallbackManager_Lcom_facebook_FacebookCallback_I (IntPtr jnienv, IntPtr native__this, IntPtr native_callbackManager, IntPtr native__callback, int requestCode)
		{
			global::Com.Facebook.IFacebookDialog __this = global::Java.Lang.Object.GetObject<global::Com.Facebook.IFacebookDialog> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Com.Facebook.ICallbackManager callbackManager = global::Java.Lang.Object.GetObject<global::Com.Facebook.ICallbackManager> (native_callbackManager, JniHandleOwnership.DoNotTransfer);
			global::Com.Facebook.IFacebookCallback _callback = global::Java.Lang.Object.GetObject<global::Com.Facebook.IFacebookCallback> (native__callback, JniHandleOwnership.DoNotTransfer);
			__this.RegisterCallback (callbackManager, _callback, requestCode);
		}
#pragma warning restore 0169

		IntPtr id_registerCallback_Lcom_facebook_CallbackManager_Lcom_facebook_FacebookCallback_I;
		public unsafe void RegisterCallback (global::Com.Facebook.ICallbackManager callbackManager, global::Com.Facebook.IFacebookCallback callback, int requestCode)
		{
			if (id_registerCallback_Lcom_facebook_CallbackManager_Lcom_facebook_FacebookCallback_I == IntPtr.Zero)
				id_registerCallback_Lcom_facebook_CallbackManager_Lcom_facebook_FacebookCallback_I = JNIEnv.GetMethodID (class_ref, "registerCallback", "(Lcom/facebook/CallbackManager;Lcom/facebook/FacebookCallback;I)V");
			// Three slots in Java parameter order: manager, callback, then requestCode.
			JValue* __args = stackalloc JValue [3];
			__args [0] = new JValue (callbackManager == null ? IntPtr.Zero : ((global::Java.Lang.Object) callbackManager).Handle);
			__args [1] = new JValue (callback == null ? IntPtr.Zero : ((global::Java.Lang.Object) callback).Handle);
			__args [2] = new JValue (requestCode);
			JNIEnv.CallVoidMethod  (Handle, id_registerCallback_Lcom_facebook_CallbackManager_Lcom_facebook_FacebookCallback_I, __args);
		}

		static Delegate cb_show_Ljava_lang_Object_;
#pragma warning disable 0169
		static Delegate GetShow_Ljava_lang_Object_Handler ()
		{
			if (cb_show_Ljava_lang_Object_ == null)
				cb_show_Ljava_lang_Object_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_V) n_Show_Ljava_lang_Object_);
			return cb_show_Ljava_lang_Object_;
		}

		static void n_Show_Ljava_lang_Object_ (IntPtr jnienv, IntPtr native__this, IntPtr native_content)
		{
			global::Com.Facebook.IFacebookDialog __this = global::Java.Lang.Object.GetObject<global::Com.Facebook.IFacebookDialog> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// Content is wrapped as a plain Java.Lang.Object because the Java signature declares
			// it only as java/lang/Object.
			global::Java.Lang.Object content = global::Java.Lang.Object.GetObject<global::Java.Lang.Object> (native_content, JniHandleOwnership.DoNotTransfer);
			__this.Show (content);
		}
#pragma warning restore 0169

		IntPtr id_show_Ljava_lang_Object_;
		public unsafe void Show (global::Java.Lang.Object content)
		{
			// Cached per instance, so each wrapper resolves show at most once.
			if (id_show_Ljava_lang_Object_ == IntPtr.Zero)
				id_show_Ljava_lang_Object_ = JNIEnv.GetMethodID (class_ref, "show", "(Ljava/lang/Object;)V");
			// Handles the reference the same way CanShow does: a local reference is made for the
			// call and deleted right after it.
			IntPtr native_content = JNIEnv.ToLocalJniHandle (content);
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (native_content);
			JNIEnv.CallVoidMethod  (Handle, id_show_Ljava_lang_Object_, __args);
			JNIEnv.DeleteLocalRef (native_content);
		}
		/// <summary>
		/// Binds the Java type name to this class; java_class_ref, ThresholdType and JniPeerMembers
		/// all read from it.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("com/facebook/FacebookDialog", typeof (IFacebookDialogInvoker));

		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}
	}

}
