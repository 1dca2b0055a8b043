using System;
using Android.App;
using Android.Graphics;
using Com.Moat.Analytics.Mobile.Vng;
using Android.Runtime;

namespace Com.Moat.Analytics.Mobile.Vng
{
    // Metadata.xml XPath interface reference: path="/api/package[@name='com.moat.analytics.mobile.vng']/interface[@name='WebAdTracker']"
    [Register("com/moat/analytics/mobile/vng/WebAdTracker", "", "Com.Moat.Analytics.Mobile.Vng.IWebAdTrackerInvoker")]
    public interface IWebAdTracker : global::Android.Runtime.IJavaObject, global::System.IDisposable
    {
        // Metadata.xml XPath method reference: path="/api/package[@name='com.moat.analytics.mobile.vng']/interface[@name='WebAdTracker']/method[@name='setActivity' and count(parameter)=1 and parameter[1][@type='android.app.Activity']]"
        [Obsolete(@"deprecated")]
        [Register("setActivity", "(Landroid/app/Activity;)V", "GetSetActivity_Landroid_app_Activity_Handler:Com.Moat.Analytics.Mobile.Vng.IWebAdTrackerInvoker, JaldaNo.1.4-Android")]
        void SetActivity(global::Android.App.Activity p0);
        // Metadata.xml XPath method reference: path="/api/package[@name='com.moat.analytics.mobile.vng']/interface[@name='WebAdTracker']/method[@name='startTracking' and count(parameter)=0]"
        [Register("startTracking", "()V", "GetStartTrackingHandler:Com.Moat.Analytics.Mobile.Vng.IWebAdTrackerInvoker, JaldaNo.1.4-Android")]
        void StartTracking();
        // Metadata.xml XPath method reference: path="/api/package[@name='com.moat.analytics.mobile.vng']/interface[@name='WebAdTracker']/method[@name='stopTracking' and count(parameter)=0]"
        [Register("stopTracking", "()V", "GetStopTrackingHandler:Com.Moat.Analytics.Mobile.Vng.IWebAdTrackerInvoker, JaldaNo.1.4-Android")]
        void StopTracking();
    }
}
