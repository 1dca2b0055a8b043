/*
 * Declares the managed view of the Java interface com/unity3d/ads/purchasing/IPurchasing, which
 * has three parameterless callbacks and one that receives a String command. Each Register
 * attribute ties a Java name and JNI descriptor to a static handler on IPurchasingInvoker, so the
 * descriptors ()V and (Ljava/lang/String;)V must match the Java methods exactly.
 */
using System;
using Android.Runtime;
using Java.Interop;


namespace Com.Unity3d.Ads.Purchasing {

	[global::Android.Runtime.Register ("com/unity3d/ads/purchasing/IPurchasing", "", "Com.Unity3d.Ads.Purchasing.IPurchasingInvoker")]
	public interface IPurchasing : IJavaObject, IDisposable {

		[global::Android.Runtime.Register ("onGetProductCatalog", "()V", "GetOnGetProductCatalogHandler:Com.Unity3d.Ads.Purchasing.IPurchasingInvoker, IronSourceUnityAdsAdapter-Android_v4.1.3")]
		void OnGetProductCatalog ();

		[global::Android.Runtime.Register ("onGetPurchasingVersion", "()V", "GetOnGetPurchasingVersionHandler:Com.Unity3d.Ads.Purchasing.IPurchasingInvoker, IronSourceUnityAdsAdapter-Android_v4.1.3")]
		void OnGetPurchasingVersion ();

		[global::Android.Runtime.Register ("onInitializePurchasing", "()V", "GetOnInitializePurchasingHandler:Com.Unity3d.Ads.Purchasing.IPurchasingInvoker, IronSourceUnityAdsAdapter-Android_v4.1.3")]
		void OnInitializePurchasing ();

		[global::Android.Runtime.Register ("onPurchasingCommand", "(Ljava/lang/String;)V", "GetOnPurchasingCommand_Ljava_lang_String_Handler:Com.Unity3d.Ads.Purchasing.IPurchasingInvoker, IronSourceUnityAdsAdapter-Android_v4.1.3")]
		void OnPurchasingCommand (string p0);

	}
}
