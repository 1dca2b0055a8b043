#pragma warning disable 1591
using System;

namespace Com.Vungle.Warren.Network
{
	// Metadata.xml XPath interface reference: path="/api/package[@name='com.vungle.warren.network']/interface[@name='Downloader']"
	[global::Android.Runtime.Register ("com/vungle/warren/network/Downloader", "", "Com.Vungle.Warren.Network.IDownloaderInvoker")]
	public partial interface IDownloader : global::Android.Runtime.IJavaObject, IDisposable
	{
		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.network']/interface[@name='Downloader']/method[@name='download' and count(parameter)=3 and parameter[1][@type='java.lang.String'] and parameter[2][@type='java.io.File'] and parameter[3][@type='com.vungle.warren.network.Downloader.Listener']]"
		[global::Android.Runtime.Register ("download", "(Ljava/lang/String;Ljava/io/File;Lcom/vungle/warren/network/Downloader$Listener;)Z", "GetDownload_Ljava_lang_String_Ljava_io_File_Lcom_vungle_warren_network_Downloader_Listener_Handler:Com.Vungle.Warren.Network.IDownloaderInvoker, JaldaNo.1.4-Android")]
		bool Download (string? p0, global::Java.IO.File? p1, global::Com.Vungle.Warren.Network.IDownloaderListener? p2);

		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.network']/interface[@name='Downloader']/method[@name='pause' and count(parameter)=0]"
		[global::Android.Runtime.Register ("pause", "()V", "GetPauseHandler:Com.Vungle.Warren.Network.IDownloaderInvoker, JaldaNo.1.4-Android")]
		void Pause ();

		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.network']/interface[@name='Downloader']/method[@name='resume' and count(parameter)=0]"
		[global::Android.Runtime.Register ("resume", "()V", "GetResumeHandler:Com.Vungle.Warren.Network.IDownloaderInvoker, JaldaNo.1.4-Android")]
		void Resume ();

	}
}
