#pragma warning disable 1591
using System;

namespace Com.Vungle.Warren.Presenter
{
	// Metadata.xml XPath interface reference: path="/api/package[@name='com.vungle.warren.presenter']/interface[@name='AdvertisementPresenter']"
	[global::Android.Runtime.Register ("com/vungle/warren/presenter/AdvertisementPresenter", "", "Com.Vungle.Warren.Presenter.IAdvertisementPresenterInvoker")]
	public partial interface IAdvertisementPresenter : global::Android.Runtime.IJavaObject, global::Com.Vungle.Warren.UI.JavascriptBridge.IActionHandler, IDisposable
	{
		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.presenter']/interface[@name='AdvertisementPresenter']/method[@name='attach' and count(parameter)=1 and parameter[1][@type='com.vungle.warren.ui.AdView']]"
		[global::Android.Runtime.Register ("attach", "(Lcom/vungle/warren/ui/AdView;)V", "GetAttach_Lcom_vungle_warren_ui_AdView_Handler:Com.Vungle.Warren.Presenter.IAdvertisementPresenterInvoker, JaldaNo.1.4-Android")]
		void Attach (global::Com.Vungle.Warren.UI.IAdView? p0);

		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.presenter']/interface[@name='AdvertisementPresenter']/method[@name='generateSaveState' and count(parameter)=1 and parameter[1][@type='android.os.Bundle']]"
		[global::Android.Runtime.Register ("generateSaveState", "(Landroid/os/Bundle;)V", "GetGenerateSaveState_Landroid_os_Bundle_Handler:Com.Vungle.Warren.Presenter.IAdvertisementPresenterInvoker, JaldaNo.1.4-Android")]
		void GenerateSaveState (global::Android.OS.Bundle? p0);

		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.presenter']/interface[@name='AdvertisementPresenter']/method[@name='handleExit' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		[global::Android.Runtime.Register ("handleExit", "(Ljava/lang/String;)Z", "GetHandleExit_Ljava_lang_String_Handler:Com.Vungle.Warren.Presenter.IAdvertisementPresenterInvoker, JaldaNo.1.4-Android")]
		bool HandleExit (string? p0);

		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.presenter']/interface[@name='AdvertisementPresenter']/method[@name='initializeViewabilityTracker' and count(parameter)=2 and parameter[1][@type='int'] and parameter[2][@type='android.widget.VideoView']]"
		[global::Android.Runtime.Register ("initializeViewabilityTracker", "(ILandroid/widget/VideoView;)V", "GetInitializeViewabilityTracker_ILandroid_widget_VideoView_Handler:Com.Vungle.Warren.Presenter.IAdvertisementPresenterInvoker, JaldaNo.1.4-Android")]
		void InitializeViewabilityTracker (int p0, global::Android.Widget.VideoView? p1);

		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.presenter']/interface[@name='AdvertisementPresenter']/method[@name='notifyPropertiesChanged' and count(parameter)=0]"
		[global::Android.Runtime.Register ("notifyPropertiesChanged", "()V", "GetNotifyPropertiesChangedHandler:Com.Vungle.Warren.Presenter.IAdvertisementPresenterInvoker, JaldaNo.1.4-Android")]
		void NotifyPropertiesChanged ();

		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.presenter']/interface[@name='AdvertisementPresenter']/method[@name='onProgressUpdate' and count(parameter)=1 and parameter[1][@type='int']]"
		[global::Android.Runtime.Register ("onProgressUpdate", "(I)V", "GetOnProgressUpdate_IHandler:Com.Vungle.Warren.Presenter.IAdvertisementPresenterInvoker, JaldaNo.1.4-Android")]
		void OnProgressUpdate (int p0);

		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.presenter']/interface[@name='AdvertisementPresenter']/method[@name='play' and count(parameter)=0]"
		[global::Android.Runtime.Register ("play", "()V", "GetPlayHandler:Com.Vungle.Warren.Presenter.IAdvertisementPresenterInvoker, JaldaNo.1.4-Android")]
		void Play ();

		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.presenter']/interface[@name='AdvertisementPresenter']/method[@name='prepare' and count(parameter)=1 and parameter[1][@type='android.os.Bundle']]"
		[global::Android.Runtime.Register ("prepare", "(Landroid/os/Bundle;)V", "GetPrepare_Landroid_os_Bundle_Handler:Com.Vungle.Warren.Presenter.IAdvertisementPresenterInvoker, JaldaNo.1.4-Android")]
		void Prepare (global::Android.OS.Bundle? p0);

		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.presenter']/interface[@name='AdvertisementPresenter']/method[@name='reportAction' and count(parameter)=2 and parameter[1][@type='java.lang.String'] and parameter[2][@type='java.lang.String']]"
		[global::Android.Runtime.Register ("reportAction", "(Ljava/lang/String;Ljava/lang/String;)V", "GetReportAction_Ljava_lang_String_Ljava_lang_String_Handler:Com.Vungle.Warren.Presenter.IAdvertisementPresenterInvoker, JaldaNo.1.4-Android")]
		void ReportAction (string? p0, string? p1);

		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.presenter']/interface[@name='AdvertisementPresenter']/method[@name='reportError' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		[global::Android.Runtime.Register ("reportError", "(Ljava/lang/String;)V", "GetReportError_Ljava_lang_String_Handler:Com.Vungle.Warren.Presenter.IAdvertisementPresenterInvoker, JaldaNo.1.4-Android")]
		void ReportError (string? p0);

		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.presenter']/interface[@name='AdvertisementPresenter']/method[@name='restoreFromSave' and count(parameter)=1 and parameter[1][@type='android.os.Bundle']]"
		[global::Android.Runtime.Register ("restoreFromSave", "(Landroid/os/Bundle;)V", "GetRestoreFromSave_Landroid_os_Bundle_Handler:Com.Vungle.Warren.Presenter.IAdvertisementPresenterInvoker, JaldaNo.1.4-Android")]
		void RestoreFromSave (global::Android.OS.Bundle? p0);

		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.presenter']/interface[@name='AdvertisementPresenter']/method[@name='setAdVisibility' and count(parameter)=1 and parameter[1][@type='boolean']]"
		[global::Android.Runtime.Register ("setAdVisibility", "(Z)V", "GetSetAdVisibility_ZHandler:Com.Vungle.Warren.Presenter.IAdvertisementPresenterInvoker, JaldaNo.1.4-Android")]
		void SetAdVisibility (bool p0);

		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.presenter']/interface[@name='AdvertisementPresenter']/method[@name='setDirectDownloadAdapter' and count(parameter)=1 and parameter[1][@type='com.vungle.warren.DirectDownloadAdapter']]"
		[global::Android.Runtime.Register ("setDirectDownloadAdapter", "(Lcom/vungle/warren/DirectDownloadAdapter;)V", "GetSetDirectDownloadAdapter_Lcom_vungle_warren_DirectDownloadAdapter_Handler:Com.Vungle.Warren.Presenter.IAdvertisementPresenterInvoker, JaldaNo.1.4-Android")]
		void SetDirectDownloadAdapter (global::Com.Vungle.Warren.DirectDownloadAdapter? p0);

		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.presenter']/interface[@name='AdvertisementPresenter']/method[@name='setEventListener' and count(parameter)=1 and parameter[1][@type='com.vungle.warren.presenter.AdvertisementPresenter.EventListener']]"
		[global::Android.Runtime.Register ("setEventListener", "(Lcom/vungle/warren/presenter/AdvertisementPresenter$EventListener;)V", "GetSetEventListener_Lcom_vungle_warren_presenter_AdvertisementPresenter_EventListener_Handler:Com.Vungle.Warren.Presenter.IAdvertisementPresenterInvoker, JaldaNo.1.4-Android")]
		void SetEventListener (global::Com.Vungle.Warren.Presenter.IAdvertisementPresenterEventListener? p0);

		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.presenter']/interface[@name='AdvertisementPresenter']/method[@name='stop' and count(parameter)=2 and parameter[1][@type='boolean'] and parameter[2][@type='boolean']]"
		[global::Android.Runtime.Register ("stop", "(ZZ)V", "GetStop_ZZHandler:Com.Vungle.Warren.Presenter.IAdvertisementPresenterInvoker, JaldaNo.1.4-Android")]
		void Stop (bool p0, bool p1);

		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.presenter']/interface[@name='AdvertisementPresenter']/method[@name='stopViewabilityTracker' and count(parameter)=0]"
		[global::Android.Runtime.Register ("stopViewabilityTracker", "()V", "GetStopViewabilityTrackerHandler:Com.Vungle.Warren.Presenter.IAdvertisementPresenterInvoker, JaldaNo.1.4-Android")]
		void StopViewabilityTracker ();

		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.presenter']/interface[@name='AdvertisementPresenter']/method[@name='getWebViewClient' and count(parameter)=0]"
		[global::Android.Runtime.Register ("getWebViewClient", "()Landroid/webkit/WebViewClient;", "GetGetWebViewClientHandler:Com.Vungle.Warren.Presenter.IAdvertisementPresenterInvoker, JaldaNo.1.4-Android")]
		global::Android.Webkit.WebViewClient? WebViewClient { get; }

	}
}
