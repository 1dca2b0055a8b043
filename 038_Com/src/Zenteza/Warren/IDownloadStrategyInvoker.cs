using System;
using Android.Runtime;

namespace Com.Zenteza.Warren
{
    // Metadata.xml XPath interface reference: path="/api/package[@name='com.zenteza.warren']/interface[@name='DownloadStrategy']"
    [Register("com/zenteza/warren/DownloadStrategy", "", "Com.Zenteza.Warren.IDownloadStrategyInvoker")]
    public interface IDownloadStrategy : global::Android.Runtime.IJavaObject, global::System.IDisposable
    {
        // Metadata.xml XPath method reference: path="/api/package[@name='com.zenteza.warren']/interface[@name='DownloadStrategy']/method[@name='isApplicationAvailable' and count(parameter)=2 and parameter[1][@type='java.lang.String'] and parameter[2][@type='com.zenteza.warren.DownloadStrategy.VerificationCallback']]"
        [Register("isApplicationAvailable", "(Ljava/lang/String;Lcom/zenteza/warren/DownloadStrategy$VerificationCallback;)V", "GetIsApplicationAvailable_Ljava_lang_String_Lcom_zenteza_warren_DownloadStrategy_VerificationCallback_Handler:Com.Zenteza.Warren.IDownloadStrategyInvoker, JaldaNo.1.4-Android")]
        void IsApplicationAvailable(string p0, IDownloadStrategyVerificationCallback p1);
    }
}
