/*
 * Declares the managed view of the Java interface com/unity3d/ads/IUnityAdsListener, which has
 * four void callbacks: error, finish, ready and start. Each Register attribute pairs a Java method
 * name and JNI signature with the name of a static handler on IUnityAdsListenerInvoker. The
 * Xamarin.Android runtime looks those handlers up when a managed class implements the interface,
 * so the strings must match the Java side exactly.
 */
using System;
using Android.Runtime;
using Com.Unity3d.Ads;
using Java.Interop;


namespace Com.Unity3d.Ads {

	[global::Android.Runtime.Register ("com/unity3d/ads/IUnityAdsListener", "", "Com.Unity3d.Ads.IUnityAdsListenerInvoker")]
	public interface IUnityAdsListener : IJavaObject, IDisposable {

		/// <summary>
		/// The descriptor takes the nested Java type UnityAds$UnityAdsError and then a String. If
		/// the C# parameter types change without this descriptor changing too, the binding points
		/// at a different or absent Java method.
		/// </summary>
		[global::Android.Runtime.Register ("onUnityAdsError", "(Lcom/unity3d/ads/UnityAds$UnityAdsError;Ljava/lang/String;)V", "GetOnUnityAdsError_Lcom_unity3d_ads_UnityAds_UnityAdsError_Ljava_lang_String_Handler:Com.Unity3d.Ads.IUnityAdsListenerInvoker, IronSourceUnityAdsAdapter-Android_v4.1.3")]
		void OnUnityAdsError (global::Com.Unity3d.Ads.UnityAds.UnityAdsError p0, string p1);

		[global::Android.Runtime.Register ("onUnityAdsFinish", "(Ljava/lang/String;Lcom/unity3d/ads/UnityAds$FinishState;)V", "GetOnUnityAdsFinish_Ljava_lang_String_Lcom_unity3d_ads_UnityAds_FinishState_Handler:Com.Unity3d.Ads.IUnityAdsListenerInvoker, IronSourceUnityAdsAdapter-Android_v4.1.3")]
		void OnUnityAdsFinish (string p0, global::Com.Unity3d.Ads.UnityAds.FinishState p1);

		[global::Android.Runtime.Register ("onUnityAdsReady", "(Ljava/lang/String;)V", "GetOnUnityAdsReady_Ljava_lang_String_Handler:Com.Unity3d.Ads.IUnityAdsListenerInvoker, IronSourceUnityAdsAdapter-Android_v4.1.3")]
		void OnUnityAdsReady (string p0);

		[global::Android.Runtime.Register ("onUnityAdsStart", "(Ljava/lang/String;)V", "GetOnUnityAdsStart_Ljava_lang_String_Handler:Com.Unity3d.Ads.IUnityAdsListenerInvoker, IronSourceUnityAdsAdapter-Android_v4.1.3")]
		void OnUnityAdsStart (string p0);

	}
}
