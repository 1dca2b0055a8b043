#pragma warning disable 1591
using System;

namespace Com.Vungle.Warren
{
	// Metadata.xml XPath interface reference: path="/api/package[@name='com.vungle.warren']/interface[@name='HeaderBiddingCallback']"
	[global::Android.Runtime.Register ("com/vungle/warren/HeaderBiddingCallback", "", "Com.Vungle.Warren.IHeaderBiddingCallbackInvoker")]
	public partial interface IHeaderBiddingCallback : global::Android.Runtime.IJavaObject, IDisposable
	{
		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren']/interface[@name='HeaderBiddingCallback']/method[@name='adAvailableForBidToken' and count(parameter)=2 and parameter[1][@type='java.lang.String'] and parameter[2][@type='java.lang.String']]"
		[global::Android.Runtime.Register ("adAvailableForBidToken", "(Ljava/lang/String;Ljava/lang/String;)V", "GetAdAvailableForBidToken_Ljava_lang_String_Ljava_lang_String_Handler:Com.Vungle.Warren.IHeaderBiddingCallbackInvoker, JaldaNo.1.4-Android")]
		void AdAvailableForBidToken (string? p0, string? p1);

		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren']/interface[@name='HeaderBiddingCallback']/method[@name='onBidTokenAvailable' and count(parameter)=2 and parameter[1][@type='java.lang.String'] and parameter[2][@type='java.lang.String']]"
		[global::Android.Runtime.Register ("onBidTokenAvailable", "(Ljava/lang/String;Ljava/lang/String;)V", "GetOnBidTokenAvailable_Ljava_lang_String_Ljava_lang_String_Handler:Com.Vungle.Warren.IHeaderBiddingCallbackInvoker, JaldaNo.1.4-Android")]
		void OnBidTokenAvailable (string? p0, string? p1);

	}
}
