/*
 * Adapts a managed EventHandler to the Java IUnityServicesListener interface. When Java calls
 * OnUnityServicesError, the error and message are packed into UnityServicesEventArgs and raised
 * with the sender stored at construction.
 */
using System;

using Android.Runtime;

namespace Com.Unity3d.Services {
	[Android.Runtime.Register ("mono/com/unity3d/services/IUnityServicesListenerImplementor")]
	internal sealed class IUnityServicesListenerImplementor : Java.Lang.Object, IUnityServicesListener
	{
		object sender;
		
		public IUnityServicesListenerImplementor (object sender)
			: base (
				JNIEnv.StartCreateInstance ("mono/com/unity3d/services/IUnityServicesListenerImplementor", "()V"),
				JniHandleOwnership.TransferLocalRef)
		{
			JNIEnv.FinishCreateInstance (Handle, "()V");
			this.sender = sender;
		}
		
		public EventHandler<UnityServicesEventArgs> Handler;
		public void OnUnityServicesError (Com.Unity3d.Services.UnityServices.UnityServicesError p0, string p1)
		{
			// Reading Handler into a local means a concurrent unsubscribe cannot null it between
			// the check and the call.
			var __h = Handler;
			if (__h != null)
				__h (sender, new UnityServicesEventArgs (p0, p1));
		}
		
		internal static bool __IsEmpty (IUnityServicesListenerImplementor value)
		{
			return value.Handler == null;
		}
	}
}
