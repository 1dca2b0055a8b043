/*
 * Binds a generic Java builder whose product type P is erased, so Build returns an untyped Java
 * object.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace Com.Facebook.Share
{
	// Metadata.xml XPath interface reference: path="/api/package[@name='com.facebook.share']/interface[@name='ShareBuilder']"
	[Register ("com/facebook/share/ShareBuilder", "", "Com.Facebook.Share.IShareBuilderInvoker")]
	[global::Java.Interop.JavaTypeParameters (new string [] {"P","E extends com.facebook.share.ShareBuilder<P, E>"})]
	public interface IShareBuilder : IJavaObject {

		[global::Android.Runtime.Register ("build", "()Ljava/lang/Object;", "GetBuildHandler:Com.Facebook.Share.IShareBuilderInvoker, Bindings.Facebook.Common.Android")]
		global::Java.Lang.Object Build ();

	}
}
