using System;
using Android.Runtime;

namespace Com.Zenteza.Warren
{
    // Metadata.xml XPath interface reference: path="/api/package[@name='com.zenteza.warren']/interface[@name='DownloadStrategy.VerificationCallback']"
    [Register ("com/zenteza/warren/DownloadStrategy$VerificationCallback", "", "Com.Zenteza.Warren.IDownloadStrategyVerificationCallbackInvoker")]
    public interface IDownloadStrategyVerificationCallback : global::Android.Runtime.IJavaObject, global::System.IDisposable
    {
        // Metadata.xml XPath method reference: path="/api/package[@name='com.zenteza.warren']/interface[@name='DownloadStrategy.VerificationCallback']/method[@name='onResult' and count(parameter)=1 and parameter[1][@type='boolean']]"
        [Register ("onResult", "(Z)V", "GetOnResult_ZHandler:Com.Zenteza.Warren.IDownloadStrategyVerificationCallbackInvoker, JaldaNo.1.4-Android")]
        void OnResult (bool p0);
    }
}
