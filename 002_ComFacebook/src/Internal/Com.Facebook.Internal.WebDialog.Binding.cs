/*
 * Wraps the Java dialog class com/facebook/internal/WebDialog and its nested types as managed
 * peers, so that each property and method forwards through JNI using the shared _members table,
 * looked up by Java name and signature. Managed-to-Java calls pack their arguments into
 * stack-allocated JniArgumentValue arrays. Strings become local references that finally blocks
 * delete, and GC.KeepAlive keeps managed arguments reachable until the call returns. The virtual
 * members ParseResponseUri and Builder.Build also have static n_ entry points, through which Java
 * calls back into managed overrides; the delegates for these are created on first request and then
 * cached. The two invoker classes wrap Java objects that implement the listener and init-callback
 * interfaces, and each keeps the wrapped object's class as a global reference for method lookups.
 */
namespace Com.Facebook.Internal
{
	[global::Android.Runtime.Register ("com/facebook/internal/WebDialog", DoNotGenerateAcw=true)]
	public partial class WebDialog : global::Android.App.Dialog
	{
		[global::Android.Runtime.Register ("DISABLE_SSL_CHECK_FOR_TESTING")]
		public const bool DisableSslCheckForTesting = false;

		/// <summary>
		/// Per-class peer member table, keyed by the Java class name. Every instance and static
		/// call below resolves its method through this table using the __id string, so each name
		/// and signature must match the Java class exactly, or the lookup fails when the call is
		/// made.
		/// </summary>
		static readonly global::Java.Interop.JniPeerMembers _members = new global::Android.Runtime.XAPeerMembers ("com/facebook/internal/WebDialog", typeof (WebDialog));

		/// <summary>
		/// Both this and ThresholdClass return the same JNI class handle, which the runtime
		/// resolves once for the Java class.
		/// </summary>
		internal static global::System.IntPtr class_ref {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		protected override global::System.IntPtr ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Activation constructor: it wraps an existing Java object handle and creates no new Java
		/// instance. The transfer value decides whether this peer takes ownership of the reference
		/// it is given.
		/// </summary>
		protected WebDialog (global::System.IntPtr javaReference, global::Android.Runtime.JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

		/// <summary>
		/// Creates a new Java dialog. The peer starts with a zero handle, and the body fills it in.
		/// </summary>
		[global::Android.Runtime.Register (".ctor", "(Landroid/content/Context;Ljava/lang/String;)V", "")]
		protected unsafe WebDialog (global::Android.Content.Context context, string url) : base (global::System.IntPtr.Zero, global::Android.Runtime.JniHandleOwnership.DoNotTransfer)
		{
			const string __id = "(Landroid/content/Context;Ljava/lang/String;)V";

			// A non-zero Handle means a Java instance is already bound to this peer, so creating a
			// second one is skipped.
			if (((global::Java.Lang.Object) this).Handle != global::System.IntPtr.Zero)
				return;

			// NewString returns a JNI local reference to a Java copy of url. The finally block
			// deletes it whether construction succeeds or throws.
			global::System.IntPtr native_url = global::Android.Runtime.JNIEnv.NewString (url);
			try {
				global::Java.Interop.JniArgumentValue* __args = stackalloc global::Java.Interop.JniArgumentValue [2];
				// A null context is passed as a null JNI reference instead of failing here, so the
				// Java constructor decides how to handle it.
				__args [0] = new global::Java.Interop.JniArgumentValue ((context == null) ? global::System.IntPtr.Zero : ((global::Java.Lang.Object) context).Handle);
				__args [1] = new global::Java.Interop.JniArgumentValue (native_url);
				// The object is allocated for the runtime type of this, so a managed subclass is
				// paired with its matching Java class rather than with the base WebDialog class.
				var __r = _members.InstanceMethods.StartCreateInstance (__id, ((object) this).GetType (), __args);
				// The peer takes over the local reference before FinishCreateInstance runs the
				// Java constructor, so this object already holds its handle during that
				// constructor.
				SetHandle (__r.Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef);
				_members.InstanceMethods.FinishCreateInstance (__id, this, __args);
			} finally {
				global::Android.Runtime.JNIEnv.DeleteLocalRef (native_url);
				// Keeps the context peer reachable until the JNI call has finished, so its Java
				// reference is not released while the call is still using the handle.
				global::System.GC.KeepAlive (context);
			}
		}

		protected unsafe bool IsListenerCalled {
			[global::Android.Runtime.Register ("isListenerCalled", "()Z", "")]
			get {
				const string __id = "isListenerCalled.()Z";
				// This is a nonvirtual call, so it always runs WebDialog's own isListenerCalled,
				// even when the Java object belongs to a subclass that overrides it.
				return _members.InstanceMethods.InvokeNonvirtualBooleanMethod (__id, this, null);
			}
		}

		protected unsafe bool IsPageFinished {
			[global::Android.Runtime.Register ("isPageFinished", "()Z", "")]
			get {
				const string __id = "isPageFinished.()Z";
				return _members.InstanceMethods.InvokeNonvirtualBooleanMethod (__id, this, null);
			}
		}

		public unsafe IOnCompleteListener OnCompleteListener {
			[global::Android.Runtime.Register ("getOnCompleteListener", "()Lcom/facebook/internal/WebDialog$OnCompleteListener;", "")]
			get {
				const string __id = "getOnCompleteListener.()Lcom/facebook/internal/WebDialog$OnCompleteListener;";
				// The getter returns whatever listener the Java object currently holds. GetObject
				// takes ownership of the returned local reference and yields null for a null
				// handle.
				var __rm = _members.InstanceMethods.InvokeNonvirtualObjectMethod (__id, this, null);
				return global::Java.Lang.Object.GetObject<IOnCompleteListener> (__rm.Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef);
			}
			[global::Android.Runtime.Register ("setOnCompleteListener", "(Lcom/facebook/internal/WebDialog$OnCompleteListener;)V", "")]
			set {
				const string __id = "setOnCompleteListener.(Lcom/facebook/internal/WebDialog$OnCompleteListener;)V";
				try {
					global::Java.Interop.JniArgumentValue* __args = stackalloc global::Java.Interop.JniArgumentValue [1];
					// A null value is sent as a null JNI reference. The Complete event's remove
					// accessor relies on this when it assigns null.
					__args [0] = new global::Java.Interop.JniArgumentValue ((value == null) ? global::System.IntPtr.Zero : ((global::Java.Lang.Object) value).Handle);
					_members.InstanceMethods.InvokeNonvirtualVoidMethod (__id, this, __args);
				} finally {
					global::System.GC.KeepAlive (value);
				}
			}
		}

		/// <summary>
		/// A static property: both the getter and the setter call class-level Java methods, so no
		/// WebDialog instance is needed and no instance is affected individually through this
		/// wrapper.
		/// </summary>
		public static unsafe int WebDialogTheme {
			[global::Android.Runtime.Register ("getWebDialogTheme", "()I", "")]
			get {
				const string __id = "getWebDialogTheme.()I";
				return _members.StaticMethods.InvokeInt32Method (__id, null);
			}
			[global::Android.Runtime.Register ("setWebDialogTheme", "(I)V", "")]
			set {
				const string __id = "setWebDialogTheme.(I)V";
				global::Java.Interop.JniArgumentValue* __args = stackalloc global::Java.Interop.JniArgumentValue [1];
				// The int is passed directly as a JNI primitive, so no local reference has to be
				// released afterwards.
				__args [0] = new global::Java.Interop.JniArgumentValue (value);
				_members.StaticMethods.InvokeVoidMethod (__id, __args);
			}
		}

		protected unsafe global::Android.Webkit.WebView WebView {
			[global::Android.Runtime.Register ("getWebView", "()Landroid/webkit/WebView;", "")]
			get {
				const string __id = "getWebView.()Landroid/webkit/WebView;";
				var __rm = _members.InstanceMethods.InvokeNonvirtualObjectMethod (__id, this, null);
				// The WebView is fetched from the Java side on every read. The managed wrapper is
				// not stored in this class.
				return global::Java.Lang.Object.GetObject<global::Android.Webkit.WebView> (__rm.Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef);
			}
		}

		/// <summary>
		/// Static form of initDefaultTheme. Companion.InitDefaultTheme calls the Java method of the
		/// same name as an instance call on a Companion object.
		/// </summary>
		[global::Android.Runtime.Register ("initDefaultTheme", "(Landroid/content/Context;)V", "")]
		protected static unsafe void InitDefaultTheme (global::Android.Content.Context context)
		{
			const string __id = "initDefaultTheme.(Landroid/content/Context;)V";
			try {
				global::Java.Interop.JniArgumentValue* __args = stackalloc global::Java.Interop.JniArgumentValue [1];
				__args [0] = new global::Java.Interop.JniArgumentValue ((context == null) ? global::System.IntPtr.Zero : ((global::Java.Lang.Object) context).Handle);
				_members.StaticMethods.InvokeVoidMethod (__id, __args);
			} finally {
				global::System.GC.KeepAlive (context);
			}
		}

		/// <summary>
		/// Factory method. The Java method creates the dialog, and GetObject wraps the returned
		/// reference, so the result is null if Java returns null.
		/// </summary>
		[global::Android.Runtime.Register ("newInstance", "(Landroid/content/Context;Ljava/lang/String;Landroid/os/Bundle;ILcom/facebook/internal/WebDialog$OnCompleteListener;)Lcom/facebook/internal/WebDialog;", "")]
		public static unsafe WebDialog NewInstance (global::Android.Content.Context context, string action, global::Android.OS.Bundle parameters, int theme, IOnCompleteListener listener)
		{
			const string __id = "newInstance.(Landroid/content/Context;Ljava/lang/String;Landroid/os/Bundle;ILcom/facebook/internal/WebDialog$OnCompleteListener;)Lcom/facebook/internal/WebDialog;";
			global::System.IntPtr native_action = global::Android.Runtime.JNIEnv.NewString (action);
			try {
				global::Java.Interop.JniArgumentValue* __args = stackalloc global::Java.Interop.JniArgumentValue [5];
				// The arguments are placed in the exact order of the JNI signature: context,
				// action, parameters, theme, listener. Reordering them would pass values into the
				// wrong slots.
				__args [0] = new global::Java.Interop.JniArgumentValue ((context == null) ? global::System.IntPtr.Zero : ((global::Java.Lang.Object) context).Handle);
				__args [1] = new global::Java.Interop.JniArgumentValue (native_action);
				__args [2] = new global::Java.Interop.JniArgumentValue ((parameters == null) ? global::System.IntPtr.Zero : ((global::Java.Lang.Object) parameters).Handle);
				// The theme goes across as a plain int with no conversion.
				__args [3] = new global::Java.Interop.JniArgumentValue (theme);
				__args [4] = new global::Java.Interop.JniArgumentValue ((listener == null) ? global::System.IntPtr.Zero : ((global::Java.Lang.Object) listener).Handle);
				var __rm = _members.StaticMethods.InvokeObjectMethod (__id, __args);
				return global::Java.Lang.Object.GetObject<WebDialog> (__rm.Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef);
			} finally {
				// Only action was converted into a new local reference, so it is the only one
				// deleted. The other arguments are existing peers, and the following lines simply
				// keep them alive.
				global::Android.Runtime.JNIEnv.DeleteLocalRef (native_action);
				global::System.GC.KeepAlive (context);
				global::System.GC.KeepAlive (parameters);
				global::System.GC.KeepAlive (listener);
			}
		}

		/// <summary>
		/// An overload that inserts targetApp between theme and listener. Its argument array
		/// therefore has six slots, with listener in slot 5.
		/// </summary>
		[global::Android.Runtime.Register ("newInstance", "(Landroid/content/Context;Ljava/lang/String;Landroid/os/Bundle;ILcom/facebook/login/LoginTargetApp;Lcom/facebook/internal/WebDialog$OnCompleteListener;)Lcom/facebook/internal/WebDialog;", "")]
		public static unsafe WebDialog NewInstance (global::Android.Content.Context context, string action, global::Android.OS.Bundle parameters, int theme, global::Com.Facebook.Login.LoginTargetApp targetApp, IOnCompleteListener listener)
		{
			const string __id = "newInstance.(Landroid/content/Context;Ljava/lang/String;Landroid/os/Bundle;ILcom/facebook/login/LoginTargetApp;Lcom/facebook/internal/WebDialog$OnCompleteListener;)Lcom/facebook/internal/WebDialog;";
			global::System.IntPtr native_action = global::Android.Runtime.JNIEnv.NewString (action);
			try {
				global::Java.Interop.JniArgumentValue* __args = stackalloc global::Java.Interop.JniArgumentValue [6];
				__args [0] = new global::Java.Interop.JniArgumentValue ((context == null) ? global::System.IntPtr.Zero : ((global::Java.Lang.Object) context).Handle);
				__args [1] = new global::Java.Interop.JniArgumentValue (native_action);
				__args [2] = new global::Java.Interop.JniArgumentValue ((parameters == null) ? global::System.IntPtr.Zero : ((global::Java.Lang.Object) parameters).Handle);
				__args [3] = new global::Java.Interop.JniArgumentValue (theme);
				// A null targetApp is passed as a null reference, just like the other nullable
				// object arguments.
				__args [4] = new global::Java.Interop.JniArgumentValue ((targetApp == null) ? global::System.IntPtr.Zero : ((global::Java.Lang.Object) targetApp).Handle);
				__args [5] = new global::Java.Interop.JniArgumentValue ((listener == null) ? global::System.IntPtr.Zero : ((global::Java.Lang.Object) listener).Handle);
				var __rm = _members.StaticMethods.InvokeObjectMethod (__id, __args);
				return global::Java.Lang.Object.GetObject<WebDialog> (__rm.Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef);
			} finally {
				global::Android.Runtime.JNIEnv.DeleteLocalRef (native_action);
				global::System.GC.KeepAlive (context);
				global::System.GC.KeepAlive (parameters);
				global::System.GC.KeepAlive (targetApp);
				global::System.GC.KeepAlive (listener);
			}
		}

		/// <summary>
		/// Holds the delegate that marshals Java's parseResponseUri call into managed code. It
		/// starts null and is filled in by the handler getter below.
		/// </summary>
		static global::System.Delegate cb_parseResponseUri_Ljava_lang_String_;

		/// <summary>
		/// Named in the Register attribute of ParseResponseUri, and used when a managed subclass's
		/// native methods are registered. The delegate is built on the first call and the same
		/// instance is returned after that.
		/// </summary>
		static global::System.Delegate GetParseResponseUri_Ljava_lang_String_Handler ()
		{
			if (cb_parseResponseUri_Ljava_lang_String_ == null)
				cb_parseResponseUri_Ljava_lang_String_ = global::Android.Runtime.JNINativeWrapper.CreateDelegate (new global::_JniMarshal_PPL_L (n_ParseResponseUri_Ljava_lang_String_));
			return cb_parseResponseUri_Ljava_lang_String_;
		}

		/// <summary>
		/// Java-to-managed entry point. The peer and the string are read with DoNotTransfer because
		/// Java still owns those references. The call goes through the virtual ParseResponseUri so
		/// that a managed override runs, and the resulting Bundle is returned as a new local
		/// reference for Java to take.
		/// </summary>
		static global::System.IntPtr n_ParseResponseUri_Ljava_lang_String_ (global::System.IntPtr jnienv, global::System.IntPtr native__this, global::System.IntPtr native_urlString)
		{
			var __this = global::Java.Lang.Object.GetObject<WebDialog> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer);
			var urlString = global::Android.Runtime.JNIEnv.GetString (native_urlString, global::Android.Runtime.JniHandleOwnership.DoNotTransfer);
			return global::Android.Runtime.JNIEnv.ToLocalJniHandle (__this.ParseResponseUri (urlString));
		}

		/// <summary>
		/// Overridable in managed code. The attribute's third value ties the override to the n_
		/// callback above.
		/// </summary>
		[global::Android.Runtime.Register ("parseResponseUri", "(Ljava/lang/String;)Landroid/os/Bundle;", "GetParseResponseUri_Ljava_lang_String_Handler")]
		public virtual unsafe global::Android.OS.Bundle ParseResponseUri (string urlString)
		{
			const string __id = "parseResponseUri.(Ljava/lang/String;)Landroid/os/Bundle;";
			global::System.IntPtr native_urlString = global::Android.Runtime.JNIEnv.NewString (urlString);
			try {
				global::Java.Interop.JniArgumentValue* __args = stackalloc global::Java.Interop.JniArgumentValue [1];
				__args [0] = new global::Java.Interop.JniArgumentValue (native_urlString);
				// InvokeVirtualObjectMethod dispatches virtually only when the runtime type is the
				// declaring type. For a managed subclass it calls the Java implementation
				// nonvirtually, so base.ParseResponseUri from a managed override reaches Java
				// instead of looping back into the override.
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, __args);
				return global::Java.Lang.Object.GetObject<global::Android.OS.Bundle> (__rm.Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef);
			} finally {
				// Only the converted urlString reference is released. The returned Bundle's
				// reference was handed over to GetObject.
				global::Android.Runtime.JNIEnv.DeleteLocalRef (native_urlString);
			}
		}

		[global::Android.Runtime.Register ("resize", "()V", "")]
		public unsafe void Resize ()
		{
			const string __id = "resize.()V";
			// Takes no arguments, so null is passed in place of an argument array.
			_members.InstanceMethods.InvokeNonvirtualVoidMethod (__id, this, null);
		}

		[global::Android.Runtime.Register ("sendErrorToListener", "(Ljava/lang/Throwable;)V", "")]
		protected unsafe void SendErrorToListener (global::Java.Lang.Throwable error)
		{
			const string __id = "sendErrorToListener.(Ljava/lang/Throwable;)V";
			try {
				global::Java.Interop.JniArgumentValue* __args = stackalloc global::Java.Interop.JniArgumentValue [1];
				// Throwable already derives from Java.Lang.Object, so its Handle is read without a
				// cast, and a null error becomes a null reference.
				__args [0] = new global::Java.Interop.JniArgumentValue ((error == null) ? global::System.IntPtr.Zero : error.Handle);
				_members.InstanceMethods.InvokeNonvirtualVoidMethod (__id, this, __args);
			} finally {
				global::System.GC.KeepAlive (error);
			}
		}

		[global::Android.Runtime.Register ("sendSuccessToListener", "(Landroid/os/Bundle;)V", "")]
		protected unsafe void SendSuccessToListener (global::Android.OS.Bundle values)
		{
			const string __id = "sendSuccessToListener.(Landroid/os/Bundle;)V";
			try {
				global::Java.Interop.JniArgumentValue* __args = stackalloc global::Java.Interop.JniArgumentValue [1];
				// A null values Bundle is sent as a null reference. What the Java side does with
				// it is decided there.
				__args [0] = new global::Java.Interop.JniArgumentValue ((values == null) ? global::System.IntPtr.Zero : ((global::Java.Lang.Object) values).Handle);
				_members.InstanceMethods.InvokeNonvirtualVoidMethod (__id, this, __args);
			} finally {
				global::System.GC.KeepAlive (values);
			}
		}

		/// <summary>
		/// A static call, so the callback is handed to the Java class as a whole rather than to any
		/// single dialog instance.
		/// </summary>
		[global::Android.Runtime.Register ("setInitCallback", "(Lcom/facebook/internal/WebDialog$InitCallback;)V", "")]
		public static unsafe void SetInitCallback (IInitCallback callback)
		{
			const string __id = "setInitCallback.(Lcom/facebook/internal/WebDialog$InitCallback;)V";
			try {
				global::Java.Interop.JniArgumentValue* __args = stackalloc global::Java.Interop.JniArgumentValue [1];
				// Interface-typed arguments are cast to Java.Lang.Object to reach their handle, so
				// the implementation must be a Java peer.
				__args [0] = new global::Java.Interop.JniArgumentValue ((callback == null) ? global::System.IntPtr.Zero : ((global::Java.Lang.Object) callback).Handle);
				_members.StaticMethods.InvokeVoidMethod (__id, __args);
			} finally {
				global::System.GC.KeepAlive (callback);
			}
		}

		/// <summary>
		/// Wraps the Java builder for the dialog. The configured values are read back through the
		/// getters, SetOnCompleteListener and SetTheme return a Builder so calls can be chained,
		/// and Build produces the WebDialog.
		/// </summary>
		[global::Android.Runtime.Register ("com/facebook/internal/WebDialog$Builder", DoNotGenerateAcw=true)]
		public class Builder : global::Java.Lang.Object
		{
			/// <summary>
			/// The builder's own member table, keyed by its nested Java class name, which is
			/// separate from the dialog's table.
			/// </summary>
			static readonly global::Java.Interop.JniPeerMembers _members = new global::Android.Runtime.XAPeerMembers ("com/facebook/internal/WebDialog$Builder", typeof (Builder));

			internal static global::System.IntPtr class_ref {
				get { return _members.JniPeerType.PeerReference.Handle; }
			}

			public override global::Java.Interop.JniPeerMembers JniPeerMembers {
				get { return _members; }
			}

			protected override global::System.IntPtr ThresholdClass {
				get { return _members.JniPeerType.PeerReference.Handle; }
			}

			protected override global::System.Type ThresholdType {
				get { return _members.ManagedPeerType; }
			}

			/// <summary>
			/// Activation constructor used when an existing Java builder handle is wrapped.
			/// </summary>
			protected Builder (global::System.IntPtr javaReference, global::Android.Runtime.JniHandleOwnership transfer) : base (javaReference, transfer)
			{
			}

			/// <summary>
			/// Creates a Java builder from a context, an action and parameters. Like the dialog
			/// constructor, it returns early if a handle is already bound.
			/// </summary>
			[global::Android.Runtime.Register (".ctor", "(Landroid/content/Context;Ljava/lang/String;Landroid/os/Bundle;)V", "")]
			public unsafe Builder (global::Android.Content.Context context, string action, global::Android.OS.Bundle parameters) : base (global::System.IntPtr.Zero, global::Android.Runtime.JniHandleOwnership.DoNotTransfer)
			{
				const string __id = "(Landroid/content/Context;Ljava/lang/String;Landroid/os/Bundle;)V";

				if (((global::Java.Lang.Object) this).Handle != global::System.IntPtr.Zero)
					return;

				global::System.IntPtr native_action = global::Android.Runtime.JNIEnv.NewString (action);
				try {
					global::Java.Interop.JniArgumentValue* __args = stackalloc global::Java.Interop.JniArgumentValue [3];
					// The arguments keep the signature's order: context, action, parameters.
					__args [0] = new global::Java.Interop.JniArgumentValue ((context == null) ? global::System.IntPtr.Zero : ((global::Java.Lang.Object) context).Handle);
					__args [1] = new global::Java.Interop.JniArgumentValue (native_action);
					__args [2] = new global::Java.Interop.JniArgumentValue ((parameters == null) ? global::System.IntPtr.Zero : ((global::Java.Lang.Object) parameters).Handle);
					var __r = _members.InstanceMethods.StartCreateInstance (__id, ((object) this).GetType (), __args);
					SetHandle (__r.Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef);
					_members.InstanceMethods.FinishCreateInstance (__id, this, __args);
				} finally {
					global::Android.Runtime.JNIEnv.DeleteLocalRef (native_action);
					global::System.GC.KeepAlive (context);
					global::System.GC.KeepAlive (parameters);
				}
			}

			/// <summary>
			/// Overload that also passes applicationId. In the signature it comes before action, so
			/// the two strings must stay in slots 1 and 2 in this order.
			/// </summary>
			[global::Android.Runtime.Register (".ctor", "(Landroid/content/Context;Ljava/lang/String;Ljava/lang/String;Landroid/os/Bundle;)V", "")]
			public unsafe Builder (global::Android.Content.Context context, string applicationId, string action, global::Android.OS.Bundle parameters) : base (global::System.IntPtr.Zero, global::Android.Runtime.JniHandleOwnership.DoNotTransfer)
			{
				const string __id = "(Landroid/content/Context;Ljava/lang/String;Ljava/lang/String;Landroid/os/Bundle;)V";

				if (((global::Java.Lang.Object) this).Handle != global::System.IntPtr.Zero)
					return;

				// Two strings are converted to local references, and the finally block deletes
				// both.
				global::System.IntPtr native_applicationId = global::Android.Runtime.JNIEnv.NewString (applicationId);
				global::System.IntPtr native_action = global::Android.Runtime.JNIEnv.NewString (action);
				try {
					global::Java.Interop.JniArgumentValue* __args = stackalloc global::Java.Interop.JniArgumentValue [4];
					__args [0] = new global::Java.Interop.JniArgumentValue ((context == null) ? global::System.IntPtr.Zero : ((global::Java.Lang.Object) context).Handle);
					__args [1] = new global::Java.Interop.JniArgumentValue (native_applicationId);
					__args [2] = new global::Java.Interop.JniArgumentValue (native_action);
					__args [3] = new global::Java.Interop.JniArgumentValue ((parameters == null) ? global::System.IntPtr.Zero : ((global::Java.Lang.Object) parameters).Handle);
					var __r = _members.InstanceMethods.StartCreateInstance (__id, ((object) this).GetType (), __args);
					SetHandle (__r.Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef);
					_members.InstanceMethods.FinishCreateInstance (__id, this, __args);
				} finally {
					// Both converted string references are deleted here, even if
					// StartCreateInstance or FinishCreateInstance threw.
					global::Android.Runtime.JNIEnv.DeleteLocalRef (native_applicationId);
					global::Android.Runtime.JNIEnv.DeleteLocalRef (native_action);
					global::System.GC.KeepAlive (context);
					global::System.GC.KeepAlive (parameters);
				}
			}

			public unsafe string ApplicationId {
				[global::Android.Runtime.Register ("getApplicationId", "()Ljava/lang/String;", "")]
				get {
					const string __id = "getApplicationId.()Ljava/lang/String;";
					var __rm = _members.InstanceMethods.InvokeNonvirtualObjectMethod (__id, this, null);
					// GetString converts the returned Java string to a managed string and releases
					// the local reference. A null handle yields null.
					return global::Android.Runtime.JNIEnv.GetString (__rm.Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef);
				}
			}

			public unsafe global::Android.Content.Context Context {
				[global::Android.Runtime.Register ("getContext", "()Landroid/content/Context;", "")]
				get {
					const string __id = "getContext.()Landroid/content/Context;";
					var __rm = _members.InstanceMethods.InvokeNonvirtualObjectMethod (__id, this, null);
					// Returns the context held by the Java builder, wrapped as a managed peer.
					return global::Java.Lang.Object.GetObject<global::Android.Content.Context> (__rm.Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef);
				}
			}

			public unsafe IOnCompleteListener Listener {
				[global::Android.Runtime.Register ("getListener", "()Lcom/facebook/internal/WebDialog$OnCompleteListener;", "")]
				get {
					const string __id = "getListener.()Lcom/facebook/internal/WebDialog$OnCompleteListener;";
					var __rm = _members.InstanceMethods.InvokeNonvirtualObjectMethod (__id, this, null);
					// The listener is read from the Java builder, so it reflects the latest
					// SetOnCompleteListener call made on the Java object.
					return global::Java.Lang.Object.GetObject<IOnCompleteListener> (__rm.Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef);
				}
			}

			public unsafe global::Android.OS.Bundle Parameters {
				[global::Android.Runtime.Register ("getParameters", "()Landroid/os/Bundle;", "")]
				get {
					const string __id = "getParameters.()Landroid/os/Bundle;";
					var __rm = _members.InstanceMethods.InvokeNonvirtualObjectMethod (__id, this, null);
					// A Bundle peer for the builder's parameters, taken from the Java getter on
					// each read.
					return global::Java.Lang.Object.GetObject<global::Android.OS.Bundle> (__rm.Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef);
				}
			}

			public unsafe int Theme {
				[global::Android.Runtime.Register ("getTheme", "()I", "")]
				get {
					const string __id = "getTheme.()I";
					// The theme is read from the Java builder as an int.
					return _members.InstanceMethods.InvokeNonvirtualInt32Method (__id, this, null);
				}
			}

			/// <summary>
			/// Caches the delegate through which Java calls build on a managed subclass of Builder.
			/// </summary>
			static global::System.Delegate cb_build;

			/// <summary>
			/// Named in Build's Register attribute. The delegate is created once and then reused.
			/// </summary>
			static global::System.Delegate GetBuildHandler ()
			{
				if (cb_build == null)
					cb_build = global::Android.Runtime.JNINativeWrapper.CreateDelegate (new global::_JniMarshal_PP_L (n_Build));
				return cb_build;
			}

			/// <summary>
			/// Java calls this when build is dispatched on a managed subclass. It runs the virtual
			/// Build and returns the dialog as a new local reference for Java.
			/// </summary>
			static global::System.IntPtr n_Build (global::System.IntPtr jnienv, global::System.IntPtr native__this)
			{
				var __this = global::Java.Lang.Object.GetObject<Builder> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer);
				return global::Android.Runtime.JNIEnv.ToLocalJniHandle (__this.Build ());
			}

			[global::Android.Runtime.Register ("build", "()Lcom/facebook/internal/WebDialog;", "GetBuildHandler")]
			public virtual unsafe WebDialog Build ()
			{
				const string __id = "build.()Lcom/facebook/internal/WebDialog;";
				// As with ParseResponseUri, the virtual invoke avoids recursion when a managed
				// override calls base.Build.
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
				return global::Java.Lang.Object.GetObject<WebDialog> (__rm.Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef);
			}

			/// <summary>
			/// Sets the listener on the Java builder and returns the Builder that the Java method
			/// returns, so calls can be chained.
			/// </summary>
			[global::Android.Runtime.Register ("setOnCompleteListener", "(Lcom/facebook/internal/WebDialog$OnCompleteListener;)Lcom/facebook/internal/WebDialog$Builder;", "")]
			public unsafe Builder SetOnCompleteListener (IOnCompleteListener listener)
			{
				const string __id = "setOnCompleteListener.(Lcom/facebook/internal/WebDialog$OnCompleteListener;)Lcom/facebook/internal/WebDialog$Builder;";
				try {
					global::Java.Interop.JniArgumentValue* __args = stackalloc global::Java.Interop.JniArgumentValue [1];
					__args [0] = new global::Java.Interop.JniArgumentValue ((listener == null) ? global::System.IntPtr.Zero : ((global::Java.Lang.Object) listener).Handle);
					var __rm = _members.InstanceMethods.InvokeNonvirtualObjectMethod (__id, this, __args);
					// The return value is wrapped from the Java result handle rather than
					// returning this.
					return global::Java.Lang.Object.GetObject<Builder> (__rm.Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef);
				} finally {
					global::System.GC.KeepAlive (listener);
				}
			}

			[global::Android.Runtime.Register ("setTheme", "(I)Lcom/facebook/internal/WebDialog$Builder;", "")]
			public unsafe Builder SetTheme (int theme)
			{
				const string __id = "setTheme.(I)Lcom/facebook/internal/WebDialog$Builder;";
				global::Java.Interop.JniArgumentValue* __args = stackalloc global::Java.Interop.JniArgumentValue [1];
				// The theme int is passed as a primitive, so this method needs no finally block.
				__args [0] = new global::Java.Interop.JniArgumentValue (theme);
				var __rm = _members.InstanceMethods.InvokeNonvirtualObjectMethod (__id, this, __args);
				return global::Java.Lang.Object.GetObject<Builder> (__rm.Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef);
			}
		}

		/// <summary>
		/// Wraps the Java companion object. Its members mirror WebDialog's static initDefaultTheme
		/// and newInstance, but they call instance methods nonvirtually on a Companion object,
		/// which they must be given.
		/// </summary>
		[global::Android.Runtime.Register ("com/facebook/internal/WebDialog$Companion", DoNotGenerateAcw=true)]
		public sealed class Companion : global::Java.Lang.Object
		{
			static readonly global::Java.Interop.JniPeerMembers _members = new global::Android.Runtime.XAPeerMembers ("com/facebook/internal/WebDialog$Companion", typeof (Companion));

			internal static global::System.IntPtr class_ref {
				get { return _members.JniPeerType.PeerReference.Handle; }
			}

			public override global::Java.Interop.JniPeerMembers JniPeerMembers {
				get { return _members; }
			}

			protected override global::System.IntPtr ThresholdClass {
				get { return _members.JniPeerType.PeerReference.Handle; }
			}

			protected override global::System.Type ThresholdType {
				get { return _members.ManagedPeerType; }
			}

			/// <summary>
			/// Internal activation constructor: managed code gets a Companion only by wrapping an
			/// existing Java handle.
			/// </summary>
			internal Companion (global::System.IntPtr javaReference, global::Android.Runtime.JniHandleOwnership transfer) : base (javaReference, transfer)
			{
			}

			[global::Android.Runtime.Register ("initDefaultTheme", "(Landroid/content/Context;)V", "")]
			protected unsafe void InitDefaultTheme (global::Android.Content.Context context)
			{
				const string __id = "initDefaultTheme.(Landroid/content/Context;)V";
				try {
					global::Java.Interop.JniArgumentValue* __args = stackalloc global::Java.Interop.JniArgumentValue [1];
					__args [0] = new global::Java.Interop.JniArgumentValue ((context == null) ? global::System.IntPtr.Zero : ((global::Java.Lang.Object) context).Handle);
					// A nonvirtual instance call on the companion object, with the context as its
					// only argument.
					_members.InstanceMethods.InvokeNonvirtualVoidMethod (__id, this, __args);
				} finally {
					global::System.GC.KeepAlive (context);
				}
			}

			[global::Android.Runtime.Register ("newInstance", "(Landroid/content/Context;Ljava/lang/String;Landroid/os/Bundle;ILcom/facebook/internal/WebDialog$OnCompleteListener;)Lcom/facebook/internal/WebDialog;", "")]
			public unsafe WebDialog NewInstance (global::Android.Content.Context context, string action, global::Android.OS.Bundle parameters, int theme, IOnCompleteListener listener)
			{
				const string __id = "newInstance.(Landroid/content/Context;Ljava/lang/String;Landroid/os/Bundle;ILcom/facebook/internal/WebDialog$OnCompleteListener;)Lcom/facebook/internal/WebDialog;";
				global::System.IntPtr native_action = global::Android.Runtime.JNIEnv.NewString (action);
				try {
					global::Java.Interop.JniArgumentValue* __args = stackalloc global::Java.Interop.JniArgumentValue [5];
					__args [0] = new global::Java.Interop.JniArgumentValue ((context == null) ? global::System.IntPtr.Zero : ((global::Java.Lang.Object) context).Handle);
					__args [1] = new global::Java.Interop.JniArgumentValue (native_action);
					__args [2] = new global::Java.Interop.JniArgumentValue ((parameters == null) ? global::System.IntPtr.Zero : ((global::Java.Lang.Object) parameters).Handle);
					__args [3] = new global::Java.Interop.JniArgumentValue (theme);
					__args [4] = new global::Java.Interop.JniArgumentValue ((listener == null) ? global::System.IntPtr.Zero : ((global::Java.Lang.Object) listener).Handle);
					// Same argument layout as the static WebDialog.NewInstance, but invoked on
					// this companion instance.
					var __rm = _members.InstanceMethods.InvokeNonvirtualObjectMethod (__id, this, __args);
					return global::Java.Lang.Object.GetObject<WebDialog> (__rm.Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef);
				} finally {
					global::Android.Runtime.JNIEnv.DeleteLocalRef (native_action);
					global::System.GC.KeepAlive (context);
					global::System.GC.KeepAlive (parameters);
					global::System.GC.KeepAlive (listener);
				}
			}

			[global::Android.Runtime.Register ("newInstance", "(Landroid/content/Context;Ljava/lang/String;Landroid/os/Bundle;ILcom/facebook/login/LoginTargetApp;Lcom/facebook/internal/WebDialog$OnCompleteListener;)Lcom/facebook/internal/WebDialog;", "")]
			public unsafe WebDialog NewInstance (global::Android.Content.Context context, string action, global::Android.OS.Bundle parameters, int theme, global::Com.Facebook.Login.LoginTargetApp targetApp, IOnCompleteListener listener)
			{
				const string __id = "newInstance.(Landroid/content/Context;Ljava/lang/String;Landroid/os/Bundle;ILcom/facebook/login/LoginTargetApp;Lcom/facebook/internal/WebDialog$OnCompleteListener;)Lcom/facebook/internal/WebDialog;";
				global::System.IntPtr native_action = global::Android.Runtime.JNIEnv.NewString (action);
				try {
					global::Java.Interop.JniArgumentValue* __args = stackalloc global::Java.Interop.JniArgumentValue [6];
					__args [0] = new global::Java.Interop.JniArgumentValue ((context == null) ? global::System.IntPtr.Zero : ((global::Java.Lang.Object) context).Handle);
					__args [1] = new global::Java.Interop.JniArgumentValue (native_action);
					__args [2] = new global::Java.Interop.JniArgumentValue ((parameters == null) ? global::System.IntPtr.Zero : ((global::Java.Lang.Object) parameters).Handle);
					__args [3] = new global::Java.Interop.JniArgumentValue (theme);
					__args [4] = new global::Java.Interop.JniArgumentValue ((targetApp == null) ? global::System.IntPtr.Zero : ((global::Java.Lang.Object) targetApp).Handle);
					__args [5] = new global::Java.Interop.JniArgumentValue ((listener == null) ? global::System.IntPtr.Zero : ((global::Java.Lang.Object) listener).Handle);
					// The six-argument form, with targetApp in slot 4 and listener in slot 5,
					// matching the signature.
					var __rm = _members.InstanceMethods.InvokeNonvirtualObjectMethod (__id, this, __args);
					return global::Java.Lang.Object.GetObject<WebDialog> (__rm.Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef);
				} finally {
					global::Android.Runtime.JNIEnv.DeleteLocalRef (native_action);
					global::System.GC.KeepAlive (context);
					global::System.GC.KeepAlive (parameters);
					global::System.GC.KeepAlive (targetApp);
					global::System.GC.KeepAlive (listener);
				}
			}
		}

		/// <summary>
		/// Wraps a Java object that implements InitCallback so managed code can call OnInit on it.
		/// It is named in the interface's Register attribute, which links the interface to this
		/// class.
		/// </summary>
		[global::Android.Runtime.Register ("com/facebook/internal/WebDialog$InitCallback", DoNotGenerateAcw=true)]
		internal class IInitCallbackInvoker : global::Java.Lang.Object, IInitCallback
		{
			static readonly global::Java.Interop.JniPeerMembers _members = new global::Android.Runtime.XAPeerMembers ("com/facebook/internal/WebDialog$InitCallback", typeof (IInitCallbackInvoker));

			/// <summary>
			/// The JNI handle of the InitCallback interface class itself, used only by Validate.
			/// The class_ref field below holds the concrete class of the wrapped object.
			/// </summary>
			static global::System.IntPtr java_class_ref {
				get { return _members.JniPeerType.PeerReference.Handle; }
			}

			public override global::Java.Interop.JniPeerMembers JniPeerMembers {
				get { return _members; }
			}

			/// <summary>
			/// Returns the wrapped object's concrete class rather than the interface class.
			/// </summary>
			protected override global::System.IntPtr ThresholdClass {
				get { return class_ref; }
			}

			protected override global::System.Type ThresholdType {
				get { return _members.ManagedPeerType; }
			}

			/// <summary>
			/// A global reference to the wrapped object's class. It is set in the constructor and
			/// released in Dispose.
			/// </summary>
			global::System.IntPtr class_ref;

			/// <summary>
			/// Wraps a raw handle as IInitCallback by way of the standard peer lookup.
			/// </summary>
			public static IInitCallback GetObject (global::System.IntPtr handle, global::Android.Runtime.JniHandleOwnership transfer)
			{
				return global::Java.Lang.Object.GetObject<IInitCallback> (handle, transfer);
			}

			/// <summary>
			/// Runs before the base constructor takes the handle. If the object does not implement
			/// InitCallback, it throws InvalidCastException naming both types, and no peer is
			/// created.
			/// </summary>
			static global::System.IntPtr Validate (global::System.IntPtr handle)
			{
				if (!global::Android.Runtime.JNIEnv.IsInstanceOf (handle, java_class_ref))
					throw new global::System.InvalidCastException (string.Format ("Unable to convert instance of type '{0}' to type '{1}'.",
						global::Android.Runtime.JNIEnv.GetClassNameFromInstance (handle), "com.facebook.internal.WebDialog.InitCallback"));
				return handle;
			}

			protected override void Dispose (bool disposing)
			{
				// The global class reference is deleted only if it is still set, and then zeroed,
				// so a second Dispose does not delete it twice.
				if (this.class_ref != global::System.IntPtr.Zero)
					global::Android.Runtime.JNIEnv.DeleteGlobalRef (this.class_ref);
				this.class_ref = global::System.IntPtr.Zero;
				base.Dispose (disposing);
			}

			/// <summary>
			/// GetObjectClass returns a local reference. That reference is promoted to a global one
			/// so it stays valid beyond the current JNI call, and the local reference is deleted
			/// straight away.
			/// </summary>
			public IInitCallbackInvoker (global::System.IntPtr handle, global::Android.Runtime.JniHandleOwnership transfer) : base (Validate (handle), transfer)
			{
				global::System.IntPtr local_ref = global::Android.Runtime.JNIEnv.GetObjectClass (((global::Java.Lang.Object) this).Handle);
				this.class_ref = global::Android.Runtime.JNIEnv.NewGlobalRef (local_ref);
				global::Android.Runtime.JNIEnv.DeleteLocalRef (local_ref);
			}

			/// <summary>
			/// Caches the delegate that routes Java's onInit calls to managed implementations.
			/// </summary>
			static global::System.Delegate cb_onInit_Landroid_webkit_WebView_;

			static global::System.Delegate GetOnInit_Landroid_webkit_WebView_Handler ()
			{
				if (cb_onInit_Landroid_webkit_WebView_ == null)
					cb_onInit_Landroid_webkit_WebView_ = global::Android.Runtime.JNINativeWrapper.CreateDelegate (new global::_JniMarshal_PPL_V (n_OnInit_Landroid_webkit_WebView_));
				return cb_onInit_Landroid_webkit_WebView_;
			}

			/// <summary>
			/// Java calls this on a managed implementation of IInitCallback. Both handles belong to
			/// Java, so they are read with DoNotTransfer, and a null webView handle arrives as
			/// null.
			/// </summary>
			static void n_OnInit_Landroid_webkit_WebView_ (global::System.IntPtr jnienv, global::System.IntPtr native__this, global::System.IntPtr native_webView)
			{
				var __this = global::Java.Lang.Object.GetObject<IInitCallback> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer);
				var webView = global::Java.Lang.Object.GetObject<global::Android.Webkit.WebView> (native_webView, global::Android.Runtime.JniHandleOwnership.DoNotTransfer);
				__this.OnInit (webView);
			}

			/// <summary>
			/// The method id is looked up against class_ref on the first OnInit call and reused
			/// after that. It is kept per instance because class_ref can differ between wrapped
			/// objects.
			/// </summary>
			global::System.IntPtr id_onInit_Landroid_webkit_WebView_;

			public unsafe void OnInit (global::Android.Webkit.WebView webView)
			{
				// Looks up onInit on the wrapped object's concrete class.
				if (id_onInit_Landroid_webkit_WebView_ == global::System.IntPtr.Zero)
					id_onInit_Landroid_webkit_WebView_ = global::Android.Runtime.JNIEnv.GetMethodID (class_ref, "onInit", "(Landroid/webkit/WebView;)V");
				global::Android.Runtime.JValue* __args = stackalloc global::Android.Runtime.JValue [1];
				__args [0] = new global::Android.Runtime.JValue ((webView == null) ? global::System.IntPtr.Zero : ((global::Java.Lang.Object) webView).Handle);
				// CallVoidMethod dispatches virtually, so the wrapped object's own onInit runs.
				global::Android.Runtime.JNIEnv.CallVoidMethod (((global::Java.Lang.Object) this).Handle, id_onInit_Landroid_webkit_WebView_, __args);
			}
		}

		/// <summary>
		/// The same invoker pattern as IInitCallbackInvoker, applied to OnCompleteListener objects
		/// held on the Java side, such as the one returned by the OnCompleteListener getter.
		/// </summary>
		[global::Android.Runtime.Register ("com/facebook/internal/WebDialog$OnCompleteListener", DoNotGenerateAcw=true)]
		internal class IOnCompleteListenerInvoker : global::Java.Lang.Object, IOnCompleteListener
		{
			static readonly global::Java.Interop.JniPeerMembers _members = new global::Android.Runtime.XAPeerMembers ("com/facebook/internal/WebDialog$OnCompleteListener", typeof (IOnCompleteListenerInvoker));

			/// <summary>
			/// The OnCompleteListener interface class, which Validate checks handles against.
			/// </summary>
			static global::System.IntPtr java_class_ref {
				get { return _members.JniPeerType.PeerReference.Handle; }
			}

			public override global::Java.Interop.JniPeerMembers JniPeerMembers {
				get { return _members; }
			}

			protected override global::System.IntPtr ThresholdClass {
				get { return class_ref; }
			}

			protected override global::System.Type ThresholdType {
				get { return _members.ManagedPeerType; }
			}

			global::System.IntPtr class_ref;

			public static IOnCompleteListener GetObject (global::System.IntPtr handle, global::Android.Runtime.JniHandleOwnership transfer)
			{
				return global::Java.Lang.Object.GetObject<IOnCompleteListener> (handle, transfer);
			}

			/// <summary>
			/// Rejects any handle whose object does not implement OnCompleteListener, by throwing
			/// InvalidCastException before the peer is constructed.
			/// </summary>
			static global::System.IntPtr Validate (global::System.IntPtr handle)
			{
				if (!global::Android.Runtime.JNIEnv.IsInstanceOf (handle, java_class_ref))
					throw new global::System.InvalidCastException (string.Format ("Unable to convert instance of type '{0}' to type '{1}'.",
						global::Android.Runtime.JNIEnv.GetClassNameFromInstance (handle), "com.facebook.internal.WebDialog.OnCompleteListener"));
				return handle;
			}

			/// <summary>
			/// Releases this instance's global class reference once, then passes disposal on to the
			/// base class.
			/// </summary>
			protected override void Dispose (bool disposing)
			{
				if (this.class_ref != global::System.IntPtr.Zero)
					global::Android.Runtime.JNIEnv.DeleteGlobalRef (this.class_ref);
				this.class_ref = global::System.IntPtr.Zero;
				base.Dispose (disposing);
			}

			/// <summary>
			/// Stores the wrapped object's class as a global reference, which is later used for the
			/// onComplete method-id lookup.
			/// </summary>
			public IOnCompleteListenerInvoker (global::System.IntPtr handle, global::Android.Runtime.JniHandleOwnership transfer) : base (Validate (handle), transfer)
			{
				global::System.IntPtr local_ref = global::Android.Runtime.JNIEnv.GetObjectClass (((global::Java.Lang.Object) this).Handle);
				this.class_ref = global::Android.Runtime.JNIEnv.NewGlobalRef (local_ref);
				global::Android.Runtime.JNIEnv.DeleteLocalRef (local_ref);
			}

			/// <summary>
			/// Caches the delegate for Java-to-managed onComplete calls.
			/// </summary>
			static global::System.Delegate cb_onComplete_Landroid_os_Bundle_Lcom_facebook_FacebookException_;

			static global::System.Delegate GetOnComplete_Landroid_os_Bundle_Lcom_facebook_FacebookException_Handler ()
			{
				if (cb_onComplete_Landroid_os_Bundle_Lcom_facebook_FacebookException_ == null)
					cb_onComplete_Landroid_os_Bundle_Lcom_facebook_FacebookException_ = global::Android.Runtime.JNINativeWrapper.CreateDelegate (new global::_JniMarshal_PPLL_V (n_OnComplete_Landroid_os_Bundle_Lcom_facebook_FacebookException_));
				return cb_onComplete_Landroid_os_Bundle_Lcom_facebook_FacebookException_;
			}

			/// <summary>
			/// Java calls this on managed listeners. Either values or error can arrive as a null
			/// handle, which becomes null, so implementations see both arguments independently.
			/// </summary>
			static void n_OnComplete_Landroid_os_Bundle_Lcom_facebook_FacebookException_ (global::System.IntPtr jnienv, global::System.IntPtr native__this, global::System.IntPtr native_values, global::System.IntPtr native_error)
			{
				var __this = global::Java.Lang.Object.GetObject<IOnCompleteListener> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer);
				var values = global::Java.Lang.Object.GetObject<global::Android.OS.Bundle> (native_values, global::Android.Runtime.JniHandleOwnership.DoNotTransfer);
				var error = global::Java.Lang.Object.GetObject<global::Com.Facebook.FacebookException> (native_error, global::Android.Runtime.JniHandleOwnership.DoNotTransfer);
				__this.OnComplete (values, error);
			}

			/// <summary>
			/// The onComplete method id, resolved lazily against class_ref on first use.
			/// </summary>
			global::System.IntPtr id_onComplete_Landroid_os_Bundle_Lcom_facebook_FacebookException_;

			public unsafe void OnComplete (global::Android.OS.Bundle values, global::Com.Facebook.FacebookException error)
			{
				if (id_onComplete_Landroid_os_Bundle_Lcom_facebook_FacebookException_ == global::System.IntPtr.Zero)
					id_onComplete_Landroid_os_Bundle_Lcom_facebook_FacebookException_ = global::Android.Runtime.JNIEnv.GetMethodID (class_ref, "onComplete", "(Landroid/os/Bundle;Lcom/facebook/FacebookException;)V");
				global::Android.Runtime.JValue* __args = stackalloc global::Android.Runtime.JValue [2];
				__args [0] = new global::Android.Runtime.JValue ((values == null) ? global::System.IntPtr.Zero : ((global::Java.Lang.Object) values).Handle);
				// FacebookException is cast to Throwable to reach its handle. A null error is sent
				// as a null reference.
				__args [1] = new global::Android.Runtime.JValue ((error == null) ? global::System.IntPtr.Zero : ((global::Java.Lang.Throwable) error).Handle);
				// A virtual call into the wrapped Java listener, with values in slot 0 and error
				// in slot 1.
				global::Android.Runtime.JNIEnv.CallVoidMethod (((global::Java.Lang.Object) this).Handle, id_onComplete_Landroid_os_Bundle_Lcom_facebook_FacebookException_, __args);
			}
		}

		/// <summary>
		/// A peer type for the nested WhenMappings class. Apart from the peer plumbing it has only
		/// an internal activation constructor, so it can only wrap existing handles.
		/// </summary>
		[global::Android.Runtime.Register ("com/facebook/internal/WebDialog$WhenMappings", DoNotGenerateAcw=true)]
		public sealed class WhenMappings : global::Java.Lang.Object
		{
			static readonly global::Java.Interop.JniPeerMembers _members = new global::Android.Runtime.XAPeerMembers ("com/facebook/internal/WebDialog$WhenMappings", typeof (WhenMappings));

			internal static global::System.IntPtr class_ref {
				get { return _members.JniPeerType.PeerReference.Handle; }
			}

			public override global::Java.Interop.JniPeerMembers JniPeerMembers {
				get { return _members; }
			}

			protected override global::System.IntPtr ThresholdClass {
				get { return _members.JniPeerType.PeerReference.Handle; }
			}

			protected override global::System.Type ThresholdType {
				get { return _members.ManagedPeerType; }
			}

			internal WhenMappings (global::System.IntPtr javaReference, global::Android.Runtime.JniHandleOwnership transfer) : base (javaReference, transfer)
			{
			}
		}

		/// <summary>
		/// The Register attribute links this interface to the Java InitCallback interface and names
		/// IInitCallbackInvoker as the type used to wrap Java implementations.
		/// </summary>
		[global::Android.Runtime.Register ("com/facebook/internal/WebDialog$InitCallback", "", "Com.Facebook.Internal.WebDialog/IInitCallbackInvoker")]
		public interface IInitCallback : global::Android.Runtime.IJavaObject, global::System.IDisposable, global::Java.Interop.IJavaPeerable
		{
			/// <summary>
			/// The third attribute value names the handler getter and the assembly holding it,
			/// which Java uses to reach a managed OnInit.
			/// </summary>
			[global::Android.Runtime.Register ("onInit", "(Landroid/webkit/WebView;)V", "GetOnInit_Landroid_webkit_WebView_Handler:Com.Facebook.Internal.WebDialog/IInitCallbackInvoker, Bindings.Facebook.Common.Android")]
			void OnInit (global::Android.Webkit.WebView webView);
		}

		/// <summary>
		/// Maps to the Java OnCompleteListener interface. Java implementations are wrapped through
		/// IOnCompleteListenerInvoker.
		/// </summary>
		[global::Android.Runtime.Register ("com/facebook/internal/WebDialog$OnCompleteListener", "", "Com.Facebook.Internal.WebDialog/IOnCompleteListenerInvoker")]
		public interface IOnCompleteListener : global::Android.Runtime.IJavaObject, global::System.IDisposable, global::Java.Interop.IJavaPeerable
		{
			/// <summary>
			/// The handler string points to the invoker's GetOnComplete handler getter, so Java can
			/// call managed OnComplete implementations.
			/// </summary>
			[global::Android.Runtime.Register ("onComplete", "(Landroid/os/Bundle;Lcom/facebook/FacebookException;)V", "GetOnComplete_Landroid_os_Bundle_Lcom_facebook_FacebookException_Handler:Com.Facebook.Internal.WebDialog/IOnCompleteListenerInvoker, Bindings.Facebook.Common.Android")]
			void OnComplete (global::Android.OS.Bundle values, global::Com.Facebook.FacebookException error);
		}
	}
}
