/*
 * Extends IShareBuilder for builders of ShareModel values, adding ReadFrom to copy data from an
 * existing model. Type parameters are erased, so both the model argument and the returned builder
 * are Java.Lang.Object in C#.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace Com.Facebook.Share.Model
{
	// Metadata.xml XPath interface reference: path="/api/package[@name='com.facebook.share.model']/interface[@name='ShareModelBuilder']"
	[Register ("com/facebook/share/model/ShareModelBuilder", "", "Com.Facebook.Share.Model.IShareModelBuilderInvoker")]
	[global::Java.Interop.JavaTypeParameters (new string [] {"P extends com.facebook.share.model.ShareModel","E extends com.facebook.share.model.ShareModelBuilder<P, E>"})]
	public interface IShareModelBuilder : global::Com.Facebook.Share.IShareBuilder {

		// JNI types the argument as ShareModel and the result as ShareModelBuilder, but C# sees
		// Java.Lang.Object for both. Chaining therefore needs a cast back to the builder type.
		[global::Android.Runtime.Register ("readFrom", "(Lcom/facebook/share/model/ShareModel;)Lcom/facebook/share/model/ShareModelBuilder;", "GetReadFrom_Lcom_facebook_share_model_ShareModel_Handler:Com.Facebook.Share.Model.IShareModelBuilderInvoker, Bindings.Facebook.Common.Android")]
		global::Java.Lang.Object ReadFrom (global::Java.Lang.Object model);

	}
}
