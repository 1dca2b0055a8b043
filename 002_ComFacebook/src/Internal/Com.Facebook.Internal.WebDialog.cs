/*
 * Exposes the dialog's completion listener as the Complete event. Adding a handler creates a
 * single implementor, or reuses the one still held through the weak reference, installs it as
 * OnCompleteListener, and appends the handler. Removing a handler detaches it and clears the Java
 * listener once the implementor has no handlers left. CompleteEventArgs carries the values and
 * error passed to OnComplete.
 */
namespace Com.Facebook.Internal
{
	public partial class WebDialog
	{
		System.WeakReference weak_implementor___SetOnCompleteListener;

		public event System.EventHandler<CompleteEventArgs> Complete
		{
			add
			{
				Java.Interop.EventHelper.AddEventHandler<IOnCompleteListener, IOnCompleteListenerImplementor>(
					ref weak_implementor___SetOnCompleteListener,
					__CreateIOnCompleteListenerImplementor,
					__v => OnCompleteListener = __v,
					__h => __h.Handler += value);
			}
			remove
			{
				Java.Interop.EventHelper.RemoveEventHandler<IOnCompleteListener, IOnCompleteListenerImplementor>(
					ref weak_implementor___SetOnCompleteListener,
					IOnCompleteListenerImplementor.__IsEmpty,
					__v => OnCompleteListener = null,
					__h => __h.Handler -= value);
			}
		}

		IOnCompleteListenerImplementor __CreateIOnCompleteListenerImplementor()
		{
			return new IOnCompleteListenerImplementor(this);
		}

		public class CompleteEventArgs : System.EventArgs
		{
			public CompleteEventArgs(Android.OS.Bundle values, Com.Facebook.FacebookException error)
			{
				this.values = values;
				this.error = error;
			}

			private Android.OS.Bundle values;
			public Android.OS.Bundle Values { get { return values; } }

			private Com.Facebook.FacebookException error;
			public Com.Facebook.FacebookException Error { get { return error; } }
		}
	}
}
