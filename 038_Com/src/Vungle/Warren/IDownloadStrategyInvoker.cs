using System;
using Android.Runtime;

namespace Com.Vungle.Warren
{
    // Metadata.xml XPath interface reference: path="/api/package[@name='com.vungle.warren']/interface[@name='DownloadStrategy']"
    [Register("com/vungle/warren/DownloadStrategy", "", "Com.Vungle.Warren.IDownloadStrategyInvoker")]
    public interface IDownloadStrategy : global::Android.Runtime.IJavaObject, global::System.IDisposable
    {
        // Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren']/interface[@name='DownloadStrategy']/method[@name='isApplicationAvailable' and count(parameter)=2 and parameter[1][@type='java.lang.String'] and parameter[2][@type='com.vungle.warren.DownloadStrategy.VerificationCallback']]"
        [Register("isApplicationAvailable", "(Ljava/lang/String;Lcom/vungle/warren/DownloadStrategy$VerificationCallback;)V", "GetIsApplicationAvailable_Ljava_lang_String_Lcom_vungle_warren_DownloadStrategy_VerificationCallback_Handler:Com.Vungle.Warren.IDownloadStrategyInvoker, JaldaNo.1.4-Android")]
        void IsApplicationAvailable(string p0, IDownloadStrategyVerificationCallback p1);
    }
}
