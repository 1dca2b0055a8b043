/*
 * Declares the C# side of a Java callback with cancel, error and success outcomes; each Register
 * attribute binds a method to its Java name, JNI signature and the handler getter on
 * IFacebookCallbackInvoker.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace Com.Facebook
{
	// Metadata.xml XPath interface reference: path="/api/package[@name='com.facebook']/interface[@name='FacebookCallback']"
	[Register ("com/facebook/FacebookCallback", "", "Com.Facebook.IFacebookCallbackInvoker")]
	[global::Java.Interop.JavaTypeParameters (new string [] {"RESULT"})]
	public interface IFacebookCallback : IJavaObject {

		[global::Android.Runtime.Register ("onCancel", "()V", "GetOnCancelHandler:Com.Facebook.IFacebookCallbackInvoker, Bindings.Facebook.Common.Android")]
		void OnCancel ();

		[global::Android.Runtime.Register ("onError", "(Lcom/facebook/FacebookException;)V", "GetOnError_Lcom_facebook_FacebookException_Handler:Com.Facebook.IFacebookCallbackInvoker, Bindings.Facebook.Common.Android")]
		void OnError (global::Com.Facebook.FacebookException error);

		// The RESULT type parameter is erased to Java.Lang.Object, matching the
		// (Ljava/lang/Object;)V signature, so an implementer must convert the result to its
		// concrete Java type.
		[global::Android.Runtime.Register ("onSuccess", "(Ljava/lang/Object;)V", "GetOnSuccess_Ljava_lang_Object_Handler:Com.Facebook.IFacebookCallbackInvoker, Bindings.Facebook.Common.Android")]
		void OnSuccess (global::Java.Lang.Object result);

	}
}
