#pragma warning disable 1591
using System;

namespace Com.Vungle.Warren
{
	// Metadata.xml XPath interface reference: path="/api/package[@name='com.vungle.warren']/interface[@name='InitCallback']"
	[global::Android.Runtime.Register ("com/vungle/warren/InitCallback", "", "Com.Vungle.Warren.IInitCallbackInvoker")]
	public partial interface IInitCallback : global::Android.Runtime.IJavaObject, IDisposable
	{
		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren']/interface[@name='InitCallback']/method[@name='onAutoCacheAdAvailable' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		[global::Android.Runtime.Register ("onAutoCacheAdAvailable", "(Ljava/lang/String;)V", "GetOnAutoCacheAdAvailable_Ljava_lang_String_Handler:Com.Vungle.Warren.IInitCallbackInvoker, JaldaNo.1.4-Android")]
		void OnAutoCacheAdAvailable (string? p0);

		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren']/interface[@name='InitCallback']/method[@name='onError' and count(parameter)=1 and parameter[1][@type='java.lang.Throwable']]"
		[global::Android.Runtime.Register ("onError", "(Ljava/lang/Throwable;)V", "GetOnError_Ljava_lang_Throwable_Handler:Com.Vungle.Warren.IInitCallbackInvoker, JaldaNo.1.4-Android")]
		void OnError (global::Java.Lang.Throwable? p0);

		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren']/interface[@name='InitCallback']/method[@name='onSuccess' and count(parameter)=0]"
		[global::Android.Runtime.Register ("onSuccess", "()V", "GetOnSuccessHandler:Com.Vungle.Warren.IInitCallbackInvoker, JaldaNo.1.4-Android")]
		void OnSuccess ();

	}
}
