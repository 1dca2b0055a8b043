#pragma warning disable 1591
using System;

namespace Com.Vungle.Warren
{
	// Metadata.xml XPath interface reference: path="/api/package[@name='com.vungle.warren']/interface[@name='LoadAdCallback']"
	[global::Android.Runtime.Register ("com/vungle/warren/LoadAdCallback", "", "Com.Vungle.Warren.ILoadAdCallbackInvoker")]
	public partial interface ILoadAdCallback : global::Android.Runtime.IJavaObject, IDisposable
	{
		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren']/interface[@name='LoadAdCallback']/method[@name='onAdLoad' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		[global::Android.Runtime.Register ("onAdLoad", "(Ljava/lang/String;)V", "GetOnAdLoad_Ljava_lang_String_Handler:Com.Vungle.Warren.ILoadAdCallbackInvoker, JaldaNo.1.4-Android")]
		void OnAdLoad (string? p0);

		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren']/interface[@name='LoadAdCallback']/method[@name='onError' and count(parameter)=2 and parameter[1][@type='java.lang.String'] and parameter[2][@type='java.lang.Throwable']]"
		[global::Android.Runtime.Register ("onError", "(Ljava/lang/String;Ljava/lang/Throwable;)V", "GetOnError_Ljava_lang_String_Ljava_lang_Throwable_Handler:Com.Vungle.Warren.ILoadAdCallbackInvoker, JaldaNo.1.4-Android")]
		void OnError (string? p0, global::Java.Lang.Throwable? p1);

	}
}
