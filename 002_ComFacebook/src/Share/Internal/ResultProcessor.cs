/*
 * Managed binding for the Java class com/facebook/share/internal/ResultProcessor, which receives
 * the cancel, error and success outcomes of an AppCall. Managed calls to OnCancel and OnError are
 * sent through JNI to the Java virtual methods. Java calls reach managed overrides through the
 * static n_ methods, whose delegates the Get…Handler methods named in each Register attribute
 * create once and cache. Every member goes through the shared static _members, which resolves the
 * Java class and its method IDs. OnSuccess is abstract, so a concrete subclass must supply it
 * before the constructor can be used.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace Com.Facebook.Share.Internal
{
	// Metadata.xml XPath class reference: path="/api/package[@name='com.facebook.share.internal']/class[@name='ResultProcessor']"
	[global::Android.Runtime.Register ("com/facebook/share/internal/ResultProcessor", DoNotGenerateAcw=true)]
	public abstract class ResultProcessor : global::Java.Lang.Object {
		// Metadata.xml XPath method reference: path="/api/package[@name='com.facebook.share.internal']/class[@name='ResultProcessor']/method[@name='onCancel' and count(parameter)=1 and parameter[1][@type='com.facebook.internal.AppCall']]"
		[Register ("onCancel", "(Lcom/facebook/internal/AppCall;)V", "GetOnCancel_Lcom_facebook_internal_AppCall_Handler")]
		public virtual unsafe void OnCancel (global::Com.Facebook.Internal.AppCall appCall)
		{
			// A null appCall is passed as IntPtr.Zero, so Java receives null instead of failing
			// here.
			try {
				global::Java.Interop.JniArgumentValue* __args = stackalloc global::Java.Interop.JniArgumentValue [1];
				__args [0] = new global::Java.Interop.JniArgumentValue ((appCall == null) ? IntPtr.Zero : ((global::Java.Lang.Object) appCall).Handle);
				// Virtual dispatch lets a Java-side override of onCancel run instead of the base
				// method.
				_members.InstanceMethods.InvokeVirtualVoidMethod ("onCancel.(Lcom/facebook/internal/AppCall;)V", this, __args);
			} finally {
				// Keeps appCall reachable until the JNI call returns, so its handle stays valid
				// while Java uses it.
				global::System.GC.KeepAlive (appCall);
			}
		}

#pragma warning disable 0169
		/// <summary>
		/// Caches the marshalling delegate so it is built once and stays referenced while Java may
		/// still call through it.
		/// </summary>
		static Delegate cb_onCancel_Lcom_facebook_internal_AppCall_;
#pragma warning restore 0169

		static Delegate GetOnCancel_Lcom_facebook_internal_AppCall_Handler ()
		{
			// The delegate is created on the first request; later requests return the cached
			// instance.
			if (cb_onCancel_Lcom_facebook_internal_AppCall_ == null)
				cb_onCancel_Lcom_facebook_internal_AppCall_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_V) n_OnCancel_Lcom_facebook_internal_AppCall_);
			return cb_onCancel_Lcom_facebook_internal_AppCall_;
		}

		static void n_OnCancel_Lcom_facebook_internal_AppCall_ (IntPtr jnienv, IntPtr native__this, IntPtr native_appCall)
		{
			// DoNotTransfer is used because the JNI caller keeps ownership of these references;
			// GetObject finds or wraps the managed peer for this.
			global::Com.Facebook.Share.Internal.ResultProcessor __this = global::Java.Lang.Object.GetObject<global::Com.Facebook.Share.Internal.ResultProcessor> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Com.Facebook.Internal.AppCall appCall = global::Java.Lang.Object.GetObject<global::Com.Facebook.Internal.AppCall> (native_appCall, JniHandleOwnership.DoNotTransfer);
			// Dispatches to the managed OnCancel, which runs any subclass override.
			__this.OnCancel (appCall);
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.facebook.share.internal']/class[@name='ResultProcessor']/method[@name='onError' and count(parameter)=2 and parameter[1][@type='com.facebook.internal.AppCall'] and parameter[2][@type='com.facebook.FacebookException']]"
		[Register ("onError", "(Lcom/facebook/internal/AppCall;Lcom/facebook/FacebookException;)V", "GetOnError_Lcom_facebook_internal_AppCall_Lcom_facebook_FacebookException_Handler")]
		public virtual unsafe void OnError (global::Com.Facebook.Internal.AppCall appCall, global::Com.Facebook.FacebookException error)
		{
			try {
				global::Java.Interop.JniArgumentValue* __args = stackalloc global::Java.Interop.JniArgumentValue [2];
				__args [0] = new global::Java.Interop.JniArgumentValue ((appCall == null) ? IntPtr.Zero : ((global::Java.Lang.Object) appCall).Handle);
				// FacebookException is a Java throwable, so its handle is read through Throwable;
				// a null error again becomes IntPtr.Zero.
				__args [1] = new global::Java.Interop.JniArgumentValue ((error == null) ? IntPtr.Zero : ((global::Java.Lang.Throwable) error).Handle);
				_members.InstanceMethods.InvokeVirtualVoidMethod ("onError.(Lcom/facebook/internal/AppCall;Lcom/facebook/FacebookException;)V", this, __args);
			} finally {
				global::System.GC.KeepAlive (appCall);
				// Both arguments are kept alive so neither handle is released during the call.
				global::System.GC.KeepAlive (error);
			}
		}

#pragma warning disable 0169
		/// <summary>
		/// Same caching role as the onCancel delegate, for the two-argument onError signature.
		/// </summary>
		static Delegate cb_onError_Lcom_facebook_internal_AppCall_Lcom_facebook_FacebookException_;
#pragma warning restore 0169

		static Delegate GetOnError_Lcom_facebook_internal_AppCall_Lcom_facebook_FacebookException_Handler ()
		{
			if (cb_onError_Lcom_facebook_internal_AppCall_Lcom_facebook_FacebookException_ == null)
				cb_onError_Lcom_facebook_internal_AppCall_Lcom_facebook_FacebookException_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPLL_V) n_OnError_Lcom_facebook_internal_AppCall_Lcom_facebook_FacebookException_);
			return cb_onError_Lcom_facebook_internal_AppCall_Lcom_facebook_FacebookException_;
		}

		static void n_OnError_Lcom_facebook_internal_AppCall_Lcom_facebook_FacebookException_ (IntPtr jnienv, IntPtr native__this, IntPtr native_appCall, IntPtr native_error)
		{
			global::Com.Facebook.Share.Internal.ResultProcessor __this = global::Java.Lang.Object.GetObject<global::Com.Facebook.Share.Internal.ResultProcessor> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Com.Facebook.Internal.AppCall appCall = global::Java.Lang.Object.GetObject<global::Com.Facebook.Internal.AppCall> (native_appCall, JniHandleOwnership.DoNotTransfer);
			// A null native_error reaches the managed OnError as a null error argument.
			global::Com.Facebook.FacebookException error = global::Java.Lang.Object.GetObject<global::Com.Facebook.FacebookException> (native_error, JniHandleOwnership.DoNotTransfer);
			__this.OnError (appCall, error);
		}

		/// <summary>
		/// Exposes the JNI handle of the Java class that _members resolved.
		/// </summary>
		internal static IntPtr class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		/// <summary>
		/// Together with ThresholdType, tells the base Java.Lang.Object which Java class and
		/// managed type this binding layer stands for.
		/// </summary>
		protected override IntPtr ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Shared by every member: it binds the JNI class name to this managed type and caches the
		/// method lookups used above.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("com/facebook/share/internal/ResultProcessor", typeof (ResultProcessor));

		/// <summary>
		/// Used by the runtime when it wraps a Java object that already exists; transfer says who
		/// owns javaReference.
		/// </summary>
		protected ResultProcessor (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		// Metadata.xml XPath constructor reference: path="/api/package[@name='com.facebook.share.internal']/class[@name='ResultProcessor']/constructor[@name='ResultProcessor' and count(parameter)=1 and parameter[1][@type='com.facebook.FacebookCallback']]"
		[Register (".ctor", "(Lcom/facebook/FacebookCallback;)V", "")]
		public unsafe ResultProcessor (global::Com.Facebook.IFacebookCallback callback) : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// If a handle is already set, the Java object exists already, so no second instance is
			// created.
			if (Handle != IntPtr.Zero)
				return;

			try {
				global::Java.Interop.JniArgumentValue* __args = stackalloc global::Java.Interop.JniArgumentValue [1];
				__args [0] = new global::Java.Interop.JniArgumentValue ((callback == null) ? IntPtr.Zero : ((global::Java.Lang.Object) callback).Handle);
				// GetType() passes the runtime subclass, so a managed subclass is created with its
				// own Java type rather than the abstract base.
				var __r = _members.InstanceMethods.StartCreateInstance ("(Lcom/facebook/FacebookCallback;)V", GetType (), __args);
				// Takes ownership of the local reference before FinishCreateInstance, so the Java
				// constructor runs with this peer already attached.
				SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
				_members.InstanceMethods.FinishCreateInstance ("(Lcom/facebook/FacebookCallback;)V", this, __args);
			} finally {
				// Keeps callback alive until the Java constructor has used its handle.
				global::System.GC.KeepAlive (callback);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.facebook.share.internal']/class[@name='ResultProcessor']/method[@name='onSuccess' and count(parameter)=2 and parameter[1][@type='com.facebook.internal.AppCall'] and parameter[2][@type='android.os.Bundle']]"
		[Register ("onSuccess", "(Lcom/facebook/internal/AppCall;Landroid/os/Bundle;)V", "GetOnSuccess_Lcom_facebook_internal_AppCall_Landroid_os_Bundle_Handler")]
		public abstract void OnSuccess (global::Com.Facebook.Internal.AppCall appCall, global::Android.OS.Bundle results);

#pragma warning disable 0169
		/// <summary>
		/// Caches the delegate through which Java's onSuccess reaches the managed abstract
		/// OnSuccess.
		/// </summary>
		static Delegate cb_onSuccess_Lcom_facebook_internal_AppCall_Landroid_os_Bundle_;
#pragma warning restore 0169

		/// <summary>
		/// Named by the Register attribute on OnSuccess, so the runtime calls this when it binds
		/// onSuccess.
		/// </summary>
		static Delegate GetOnSuccess_Lcom_facebook_internal_AppCall_Landroid_os_Bundle_Handler ()
		{
			if (cb_onSuccess_Lcom_facebook_internal_AppCall_Landroid_os_Bundle_ == null)
				cb_onSuccess_Lcom_facebook_internal_AppCall_Landroid_os_Bundle_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPLL_V) n_OnSuccess_Lcom_facebook_internal_AppCall_Landroid_os_Bundle_);
			return cb_onSuccess_Lcom_facebook_internal_AppCall_Landroid_os_Bundle_;
		}

		static void n_OnSuccess_Lcom_facebook_internal_AppCall_Landroid_os_Bundle_ (IntPtr jnienv, IntPtr native__this, IntPtr native_appCall, IntPtr native_results)
		{
			global::Com.Facebook.Share.Internal.ResultProcessor __this = global::Java.Lang.Object.GetObject<global::Com.Facebook.Share.Internal.ResultProcessor> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Com.Facebook.Internal.AppCall appCall = global::Java.Lang.Object.GetObject<global::Com.Facebook.Internal.AppCall> (native_appCall, JniHandleOwnership.DoNotTransfer);
			// results is wrapped without taking ownership and may be null if Java passed null.
			global::Android.OS.Bundle results = global::Java.Lang.Object.GetObject<global::Android.OS.Bundle> (native_results, JniHandleOwnership.DoNotTransfer);
			// OnSuccess is abstract, so this call always runs a subclass implementation.
			__this.OnSuccess (appCall, results);
		}

	}
}
