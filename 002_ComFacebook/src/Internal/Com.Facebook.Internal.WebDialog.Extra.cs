/*
 * Adapts the OnCompleteListener callback into .NET event handlers. A Java-registered listener
 * object holds a sender and a multicast EventHandler, and each OnComplete call raises that handler
 * with a CompleteEventArgs carrying the bundle and the error. __IsEmpty reports when no handlers
 * remain, so removing handlers can detach the listener.
 */
namespace Com.Facebook.Internal
{
	public partial class WebDialog
	{
		[global::Android.Runtime.Register ("mono/com/facebook/internal/WebDialog_OnCompleteListenerImplementor")]
		internal sealed class IOnCompleteListenerImplementor : global::Java.Lang.Object, IOnCompleteListener {
			object sender;
			public global::System.EventHandler<CompleteEventArgs> Handler;

			public IOnCompleteListenerImplementor (object sender)
				: base (
					global::Android.Runtime.JNIEnv.StartCreateInstance ("mono/com/facebook/internal/WebDialog_OnCompleteListenerImplementor", "()V"),
					global::Android.Runtime.JniHandleOwnership.TransferLocalRef)
			{
				global::Android.Runtime.JNIEnv.FinishCreateInstance (((global::Java.Lang.Object) this).Handle, "()V");
				this.sender = sender;
			}
			
			public void OnComplete (global::Android.OS.Bundle values, global::Com.Facebook.FacebookException error)
			{
				// Copying Handler to a local first means the null check and the call use the same
				// delegate.
				var __h = Handler;
				if (__h != null)
					__h (sender, new CompleteEventArgs (values, error));
			}

			internal static bool __IsEmpty (IOnCompleteListenerImplementor value)
			{
				return value.Handler == null;
			}
		
		}
	}
}
