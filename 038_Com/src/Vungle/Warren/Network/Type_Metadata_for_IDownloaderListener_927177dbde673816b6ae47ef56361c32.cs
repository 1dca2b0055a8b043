#pragma warning disable 1591
using System;

namespace Com.Vungle.Warren.Network
{
	// Metadata.xml XPath interface reference: path="/api/package[@name='com.vungle.warren.network']/interface[@name='Downloader.Listener']"
	[global::Android.Runtime.Register ("com/vungle/warren/network/Downloader$Listener", "", "Com.Vungle.Warren.Network.IDownloaderListenerInvoker")]
	public partial interface IDownloaderListener : global::Android.Runtime.IJavaObject, IDisposable
	{
		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.network']/interface[@name='Downloader.Listener']/method[@name='onComplete' and count(parameter)=1 and parameter[1][@type='java.io.File']]"
		[global::Android.Runtime.Register ("onComplete", "(Ljava/io/File;)V", "GetOnComplete_Ljava_io_File_Handler:Com.Vungle.Warren.Network.IDownloaderListenerInvoker, JaldaNo.1.4-Android")]
		void OnComplete (global::Java.IO.File? p0);

		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.network']/interface[@name='Downloader.Listener']/method[@name='onError' and count(parameter)=1 and parameter[1][@type='java.lang.Throwable']]"
		[global::Android.Runtime.Register ("onError", "(Ljava/lang/Throwable;)V", "GetOnError_Ljava_lang_Throwable_Handler:Com.Vungle.Warren.Network.IDownloaderListenerInvoker, JaldaNo.1.4-Android")]
		void OnError (global::Java.Lang.Throwable? p0);

		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.network']/interface[@name='Downloader.Listener']/method[@name='onProgress' and count(parameter)=1 and parameter[1][@type='int']]"
		[global::Android.Runtime.Register ("onProgress", "(I)V", "GetOnProgress_IHandler:Com.Vungle.Warren.Network.IDownloaderListenerInvoker, JaldaNo.1.4-Android")]
		void OnProgress (int p0);

	}
}
