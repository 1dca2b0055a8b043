/*
 * Binds a Java dialog interface whose CONTENT and RESULT type parameters both become
 * Java.Lang.Object in C#. Callers can check content with CanShow, display it with Show, and route
 * results to a callback through a callback manager. Each Register attribute names the handler
 * getter on IFacebookDialogInvoker.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace Com.Facebook
{
	// Metadata.xml XPath interface reference: path="/api/package[@name='com.facebook']/interface[@name='FacebookDialog']"
	[Register ("com/facebook/FacebookDialog", "", "Com.Facebook.IFacebookDialogInvoker")]
	[global::Java.Interop.JavaTypeParameters (new string [] {"CONTENT","RESULT"})]
	public interface IFacebookDialog : IJavaObject {

		// The content argument is untyped here, so nothing in C# checks that it fits the dialog's
		// CONTENT type.
		[global::Android.Runtime.Register ("canShow", "(Ljava/lang/Object;)Z", "GetCanShow_Ljava_lang_Object_Handler:Com.Facebook.IFacebookDialogInvoker, Bindings.Facebook.Common.Android")]
		bool CanShow (global::Java.Lang.Object content);

		// This overload passes no request code, unlike the next one.
		[global::Android.Runtime.Register ("registerCallback", "(Lcom/facebook/CallbackManager;Lcom/facebook/FacebookCallback;)V", "GetRegisterCallback_Lcom_facebook_CallbackManager_Lcom_facebook_FacebookCallback_Handler:Com.Facebook.IFacebookDialogInvoker, Bindings.Facebook.Common.Android")]
		void RegisterCallback (global::Com.Facebook.ICallbackManager callbackManager, global::Com.Facebook.IFacebookCallback callback);

		[global::Android.Runtime.Register ("registerCallback", "(Lcom/facebook/CallbackManager;Lcom/facebook/FacebookCallback;I)V", "GetRegisterCallback_Lcom_facebook_CallbackManager_Lcom_facebook_FacebookCallback_IHandler:Com.Facebook.IFacebookDialogInvoker, Bindings.Facebook.Common.Android")]
		void RegisterCallback (global::Com.Facebook.ICallbackManager callbackManager, global::Com.Facebook.IFacebookCallback callback, int requestCode);

		[global::Android.Runtime.Register ("show", "(Ljava/lang/Object;)V", "GetShow_Ljava_lang_Object_Handler:Com.Facebook.IFacebookDialogInvoker, Bindings.Facebook.Common.Android")]
		void Show (global::Java.Lang.Object content);

	}
}
