using System;
using Android.Runtime;

namespace Com.Vungle.Warren
{
    // Metadata.xml XPath interface reference: path="/api/package[@name='com.vungle.warren']/interface[@name='DownloadStrategy.VerificationCallback']"
    [Register ("com/vungle/warren/DownloadStrategy$VerificationCallback", "", "Com.Vungle.Warren.IDownloadStrategyVerificationCallbackInvoker")]
    public interface IDownloadStrategyVerificationCallback : global::Android.Runtime.IJavaObject, global::System.IDisposable
    {
        // Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren']/interface[@name='DownloadStrategy.VerificationCallback']/method[@name='onResult' and count(parameter)=1 and parameter[1][@type='boolean']]"
        [Register ("onResult", "(Z)V", "GetOnResult_ZHandler:Com.Vungle.Warren.IDownloadStrategyVerificationCallbackInvoker, JaldaNo.1.4-Android")]
        void OnResult (bool p0);
    }
}
