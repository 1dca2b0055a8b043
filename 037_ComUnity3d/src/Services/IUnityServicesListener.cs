/*
 * Declares the managed view of the Java interface com/unity3d/services/IUnityServicesListener; its
 * single callback receives a UnityServices$UnityServicesError value and a String, and its Register
 * attribute names the handler on IUnityServicesListenerInvoker that binds Java calls to it.
 */
using System;
using Android.Runtime;
using Com.Unity3d.Services;
using Java.Interop;


namespace Com.Unity3d.Services {

	[global::Android.Runtime.Register ("com/unity3d/services/IUnityServicesListener", "", "Com.Unity3d.Services.IUnityServicesListenerInvoker")]
	public interface IUnityServicesListener : IJavaObject, IDisposable {

		[global::Android.Runtime.Register ("onUnityServicesError", "(Lcom/unity3d/services/UnityServices$UnityServicesError;Ljava/lang/String;)V", "GetOnUnityServicesError_Lcom_unity3d_services_UnityServices_UnityServicesError_Ljava_lang_String_Handler:Com.Unity3d.Services.IUnityServicesListenerInvoker, IronSourceUnityAdsAdapter-Android_v4.1.3")]
		void OnUnityServicesError (global::Com.Unity3d.Services.UnityServices.UnityServicesError p0, string p1);
	}
}
