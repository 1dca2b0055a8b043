#pragma warning disable 1591
using System;

namespace Com.Vungle.Warren.Persistence
{
	// Metadata.xml XPath interface reference: path="/api/package[@name='com.vungle.warren.persistence']/interface[@name='Designer']"
	[global::Android.Runtime.Register ("com/vungle/warren/persistence/Designer", "", "Com.Vungle.Warren.Persistence.IDesignerInvoker")]
	public partial interface IDesigner : global::Android.Runtime.IJavaObject, IDisposable
	{
		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.persistence']/interface[@name='Designer']/method[@name='clearCache' and count(parameter)=0]"
		[global::Android.Runtime.Register ("clearCache", "()V", "GetClearCacheHandler:Com.Vungle.Warren.Persistence.IDesignerInvoker, JaldaNo.1.4-Android")]
		void ClearCache ();

		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.persistence']/interface[@name='Designer']/method[@name='deleteAssets' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		[global::Android.Runtime.Register ("deleteAssets", "(Ljava/lang/String;)V", "GetDeleteAssets_Ljava_lang_String_Handler:Com.Vungle.Warren.Persistence.IDesignerInvoker, JaldaNo.1.4-Android")]
		void DeleteAssets (string? p0);

		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.persistence']/interface[@name='Designer']/method[@name='getAssetDirectory' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		[global::Android.Runtime.Register ("getAssetDirectory", "(Ljava/lang/String;)Ljava/io/File;", "GetGetAssetDirectory_Ljava_lang_String_Handler:Com.Vungle.Warren.Persistence.IDesignerInvoker, JaldaNo.1.4-Android")]
		global::Java.IO.File? GetAssetDirectory (string? p0);

		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.persistence']/interface[@name='Designer']/method[@name='hasAssetsFor' and count(parameter)=2 and parameter[1][@type='java.lang.String'] and parameter[2][@type='int']]"
		[global::Android.Runtime.Register ("hasAssetsFor", "(Ljava/lang/String;I)Z", "GetHasAssetsFor_Ljava_lang_String_IHandler:Com.Vungle.Warren.Persistence.IDesignerInvoker, JaldaNo.1.4-Android")]
		bool HasAssetsFor (string? p0, int p1);

		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.persistence']/interface[@name='Designer']/method[@name='getCacheDirectory' and count(parameter)=0]"
		[global::Android.Runtime.Register ("getCacheDirectory", "()Ljava/io/File;", "GetGetCacheDirectoryHandler:Com.Vungle.Warren.Persistence.IDesignerInvoker, JaldaNo.1.4-Android")]
		global::Java.IO.File? CacheDirectory { get; }

	}
}
