#pragma warning disable 1591
using System;

namespace Com.Vungle.Warren.Presenter
{
	// Metadata.xml XPath interface reference: path="/api/package[@name='com.vungle.warren.presenter']/interface[@name='AdvertisementPresenter.EventListener']"
	[global::Android.Runtime.Register ("com/vungle/warren/presenter/AdvertisementPresenter$EventListener", "", "Com.Vungle.Warren.Presenter.IAdvertisementPresenterEventListenerInvoker")]
	public partial interface IAdvertisementPresenterEventListener : global::Android.Runtime.IJavaObject, IDisposable
	{
		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.presenter']/interface[@name='AdvertisementPresenter.EventListener']/method[@name='onError' and count(parameter)=1 and parameter[1][@type='java.lang.Throwable']]"
		[global::Android.Runtime.Register ("onError", "(Ljava/lang/Throwable;)V", "GetOnError_Ljava_lang_Throwable_Handler:Com.Vungle.Warren.Presenter.IAdvertisementPresenterEventListenerInvoker, JaldaNo.1.4-Android")]
		void OnError (global::Java.Lang.Throwable? p0);

		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.presenter']/interface[@name='AdvertisementPresenter.EventListener']/method[@name='onNext' and count(parameter)=2 and parameter[1][@type='java.lang.String'] and parameter[2][@type='java.lang.String']]"
		[global::Android.Runtime.Register ("onNext", "(Ljava/lang/String;Ljava/lang/String;)V", "GetOnNext_Ljava_lang_String_Ljava_lang_String_Handler:Com.Vungle.Warren.Presenter.IAdvertisementPresenterEventListenerInvoker, JaldaNo.1.4-Android")]
		void OnNext (string? p0, string? p1);

	}
}
