/*
 * Lets the runtime wrap Java objects whose concrete class has no C# binding as the abstract
 * ResultProcessor type. The invoker shares its own _members lookup cache and sends OnSuccess to
 * the Java object by signature, so the Java object's own implementation runs.
 */
using Android.Runtime;
using Java.Interop;
using System;

namespace Com.Facebook.Share.Internal
{
	[global::Android.Runtime.Register ("com/facebook/share/internal/ResultProcessor", DoNotGenerateAcw = true)]
	internal class ResultProcessorInvoker : global::Com.Facebook.Share.Internal.ResultProcessor
	{
		static readonly JniPeerMembers _members = new XAPeerMembers ("com/facebook/share/internal/ResultProcessor", typeof (ResultProcessorInvoker));

		/// <summary>
		/// The runtime calls this constructor to wrap a handle with the given ownership; it does
		/// not create a Java object.
		/// </summary>
		public ResultProcessorInvoker (IntPtr handle, global::Android.Runtime.JniHandleOwnership transfer) : base (handle, transfer)
		{
		}

		public override global::Java.Interop.JniPeerMembers JniPeerMembers => _members;
		protected override global::System.Type ThresholdType => _members.ManagedPeerType;

	/// <summary>
	/// The third Register argument names the handler that routes Java calls into C# overrides of
	/// OnSuccess.
	/// </summary>
	[Register ("onSuccess", "(Lcom/facebook/internal/AppCall;Landroid/os/Bundle;)V", "GetOnSuccess_Lcom_facebook_internal_AppCall_Landroid_os_Bundle_Handler")]
	public override unsafe void OnSuccess(global::Com.Facebook.Internal.AppCall? appCall, global::Android.OS.Bundle? results)
	{
		try
		{
			JniArgumentValue* __args = stackalloc JniArgumentValue[2];
			__args[0] = new JniArgumentValue((appCall == null) ? IntPtr.Zero : ((global::Java.Lang.Object)appCall).Handle);
			__args[1] = new JniArgumentValue((results == null) ? IntPtr.Zero : ((global::Java.Lang.Object)results).Handle);
			// InvokeAbstractVoidMethod dispatches virtually on the Java object, which is needed
			// because the base class declares the method abstract.
			_members.InstanceMethods.InvokeAbstractVoidMethod("onSuccess.(Lcom/facebook/internal/AppCall;Landroid/os/Bundle;)V", this, __args);
		}
		finally
		{
			// Keeps both arguments alive, and so their Java references valid, for the duration of
			// the call.
			global::System.GC.KeepAlive(appCall);
			global::System.GC.KeepAlive(results);
		}
	}


};
}
