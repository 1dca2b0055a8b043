#pragma warning disable 1591
using System;

namespace Com.Zenteza.Warren
{
	// Metadata.xml XPath interface reference: path="/api/package[@name='com.zenteza.warren']/interface[@name='ZentezaNativeAd']"
	[global::Android.Runtime.Register ("com/zenteza/warren/ZentezaNativeAd", "", "Com.Zenteza.Warren.IZentezaNativeAdInvoker")]
	public partial interface IZentezaNativeAd : global::Android.Runtime.IJavaObject, IDisposable
	{
		// Metadata.xml XPath method reference: path="/api/package[@name='com.zenteza.warren']/interface[@name='ZentezaNativeAd']/method[@name='finishDisplayingAd' and count(parameter)=0]"
		[global::Android.Runtime.Register ("finishDisplayingAd", "()V", "GetFinishDisplayingAdHandler:Com.Zenteza.Warren.IZentezaNativeAdInvoker, JaldaNo.1.4-Android")]
		void FinishDisplayingAd ();

		// Metadata.xml XPath method reference: path="/api/package[@name='com.zenteza.warren']/interface[@name='ZentezaNativeAd']/method[@name='renderNativeView' and count(parameter)=0]"
		[global::Android.Runtime.Register ("renderNativeView", "()Landroid/view/View;", "GetRenderNativeViewHandler:Com.Zenteza.Warren.IZentezaNativeAdInvoker, JaldaNo.1.4-Android")]
		global::Android.Views.View? RenderNativeView ();

		// Metadata.xml XPath method reference: path="/api/package[@name='com.zenteza.warren']/interface[@name='ZentezaNativeAd']/method[@name='setAdVisibility' and count(parameter)=1 and parameter[1][@type='boolean']]"
		[global::Android.Runtime.Register ("setAdVisibility", "(Z)V", "GetSetAdVisibility_ZHandler:Com.Zenteza.Warren.IZentezaNativeAdInvoker, JaldaNo.1.4-Android")]
		void SetAdVisibility (bool p0);

	}
}
