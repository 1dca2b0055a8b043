#pragma warning disable 1591
using System;

namespace Com.Vungle.Warren
{
	// Metadata.xml XPath interface reference: path="/api/package[@name='com.vungle.warren']/interface[@name='VungleNativeAd']"
	[global::Android.Runtime.Register ("com/vungle/warren/VungleNativeAd", "", "Com.Vungle.Warren.IVungleNativeAdInvoker")]
	public partial interface IVungleNativeAd : global::Android.Runtime.IJavaObject, IDisposable
	{
		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren']/interface[@name='VungleNativeAd']/method[@name='finishDisplayingAd' and count(parameter)=0]"
		[global::Android.Runtime.Register ("finishDisplayingAd", "()V", "GetFinishDisplayingAdHandler:Com.Vungle.Warren.IVungleNativeAdInvoker, JaldaNo.1.4-Android")]
		void FinishDisplayingAd ();

		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren']/interface[@name='VungleNativeAd']/method[@name='renderNativeView' and count(parameter)=0]"
		[global::Android.Runtime.Register ("renderNativeView", "()Landroid/view/View;", "GetRenderNativeViewHandler:Com.Vungle.Warren.IVungleNativeAdInvoker, JaldaNo.1.4-Android")]
		global::Android.Views.View? RenderNativeView ();

		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren']/interface[@name='VungleNativeAd']/method[@name='setAdVisibility' and count(parameter)=1 and parameter[1][@type='boolean']]"
		[global::Android.Runtime.Register ("setAdVisibility", "(Z)V", "GetSetAdVisibility_ZHandler:Com.Vungle.Warren.IVungleNativeAdInvoker, JaldaNo.1.4-Android")]
		void SetAdVisibility (bool p0);

	}
}
