/*
 * Declares managed wrappers for Java classes and interfaces of the SDK, each tied by Register to
 * its Java name. DoNotGenerateAcw tells the build not to generate an Android callable wrapper,
 * since the Java class already exists. The classes with a handle constructor can be built around a
 * Java reference.
 */
using System;
using Android.Runtime;

namespace Com.Facebook {

	/// <summary>
	/// Binds the SDK's core Java types that the callbacks and share utilities pass along; nothing
	/// here calls their members.
	/// </summary>
	[Register ("com/facebook/FacebookException", DoNotGenerateAcw=true)]
	public partial class FacebookException : global::Java.Lang.RuntimeException {
		/// <summary>
		/// Wraps an existing Java exception from its JNI handle. The transfer value says whether
		/// the wrapper takes over that reference.
		/// </summary>
		protected FacebookException (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) { }
	}

	[Register ("com/facebook/AccessToken", DoNotGenerateAcw=true)]
	public sealed partial class AccessToken : global::Java.Lang.Object {
	}

	[Register ("com/facebook/CallbackManager", "", "")]
	public partial interface ICallbackManager : IJavaObject {
	}

	[Register ("com/facebook/GraphResponse", DoNotGenerateAcw=true)]
	public partial class GraphResponse : global::Java.Lang.Object {
	}

	[Register ("com/facebook/GraphRequest", DoNotGenerateAcw=true)]
	public partial class GraphRequest : global::Java.Lang.Object {

		[Register ("com/facebook/GraphRequest$Callback", "", "")]
		public partial interface ICallback : IJavaObject {
		}
	}
}

namespace Com.Facebook.Internal {

	[Register ("com/facebook/internal/AppCall", DoNotGenerateAcw=true)]
	public partial class AppCall : global::Java.Lang.Object {
	}

	[Register ("com/facebook/internal/CallbackManagerImpl", DoNotGenerateAcw=true)]
	public partial class CallbackManagerImpl : global::Java.Lang.Object, global::Com.Facebook.ICallbackManager {
	}

	/// <summary>
	/// Binds the Java base of the SDK's dialogs, which FacebookDialogBaseInvoker implements.
	/// </summary>
	[Register ("com/facebook/internal/FacebookDialogBase", DoNotGenerateAcw=true)]
	public abstract partial class FacebookDialogBase : global::Java.Lang.Object {
		/// <summary>
		/// Same handle constructor as FacebookException, used to wrap a Java dialog object in
		/// managed code.
		/// </summary>
		protected FacebookDialogBase (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) { }

		protected abstract AppCall CreateBaseAppCall ();
		/// <summary>
		/// Returns a non-generic IList, so its elements carry no static type here.
		/// </summary>
		protected abstract global::System.Collections.IList Hack_OrderedModeHandlers ();
		/// <summary>
		/// Takes the concrete CallbackManagerImpl rather than the ICallbackManager interface it
		/// implements.
		/// </summary>
		protected abstract void RegisterCallbackImpl (CallbackManagerImpl callbackManager, global::Com.Facebook.IFacebookCallback callback);
	}
}
