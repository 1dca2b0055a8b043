/*
 * Binds a Java login-status callback with three outcomes. OnCompleted carries an AccessToken,
 * OnError a plain Java exception, and OnFailure no data. Each method's Register attribute points
 * at a handler getter on ILoginStatusCallbackInvoker.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace Com.Facebook
{
	// Metadata.xml XPath interface reference: path="/api/package[@name='com.facebook']/interface[@name='LoginStatusCallback']"
	[Register ("com/facebook/LoginStatusCallback", "", "Com.Facebook.ILoginStatusCallbackInvoker")]
	public interface ILoginStatusCallback : IJavaObject {

		[global::Android.Runtime.Register ("onCompleted", "(Lcom/facebook/AccessToken;)V", "GetOnCompleted_Lcom_facebook_AccessToken_Handler:Com.Facebook.ILoginStatusCallbackInvoker, Bindings.Facebook.Common.Android")]
		void OnCompleted (global::Com.Facebook.AccessToken accessToken);

		/// <summary>
		/// This takes a general Java.Lang.Exception, not the FacebookException used by
		/// IFacebookCallback.OnError.
		/// </summary>
		[global::Android.Runtime.Register ("onError", "(Ljava/lang/Exception;)V", "GetOnError_Ljava_lang_Exception_Handler:Com.Facebook.ILoginStatusCallbackInvoker, Bindings.Facebook.Common.Android")]
		void OnError (global::Java.Lang.Exception exception);

		/// <summary>
		/// The ()V signature means this outcome carries no argument at all.
		/// </summary>
		[global::Android.Runtime.Register ("onFailure", "()V", "GetOnFailureHandler:Com.Facebook.ILoginStatusCallbackInvoker, Bindings.Facebook.Common.Android")]
		void OnFailure ();

	}
}
