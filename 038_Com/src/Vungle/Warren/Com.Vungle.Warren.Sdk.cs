/*
 * Several Java types from the SDK get managed peers here so the entry points can take them and
 * hand them back. PriorityRunnable is an abstract base whose subclasses supply Priority and Run.
 * Two EventArgs classes carry the arguments of the presenter listener callbacks. The implementor
 * is called from Java through OnError and OnNext, wraps those arguments, and invokes whichever
 * handler delegate is set, passing the sender stored at construction.
 */
using System;
using Android.Runtime;

namespace Com.Vungle.Warren {

	// Bind the SDK's Java types that the entry points take or hand back; nothing here calls their
	// members.

	[Register ("com/vungle/warren/PublisherDirectDownload", "", "")]
	public partial interface IPublisherDirectDownload : IJavaObject {
	}

	[Register ("com/vungle/warren/SDKDownloadClient", DoNotGenerateAcw=true)]
	public partial class SDKDownloadClient : global::Java.Lang.Object {
	}

	[Register ("com/vungle/warren/AdConfig", DoNotGenerateAcw=true)]
	public partial class AdConfig : global::Java.Lang.Object {
	}
}

namespace Com.Vungle.Warren.Tasks {

	[Register ("com/vungle/warren/tasks/JobInfo", DoNotGenerateAcw=true)]
	public partial class JobInfo : global::Java.Lang.Object {
	}
}

namespace Com.Vungle.Warren.Tasks.Runnable {

	/// <summary>
	/// Binds the Java base of the SDK's prioritized runnables, which JobRunnable extends.
	/// </summary>
	[Register ("com/vungle/warren/tasks/runnable/PriorityRunnable", DoNotGenerateAcw=true)]
	public abstract partial class PriorityRunnable : global::Java.Lang.Object, global::Java.Lang.IRunnable {
		/// <summary>
		/// Protected, so only subclasses wrap an existing Java runnable through this constructor.
		/// </summary>
		protected PriorityRunnable (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) { }

		/// <summary>
		/// Returns a boxed Java Integer instead of an int, so an implementation may return null.
		/// </summary>
		public abstract global::Java.Lang.Integer Priority { get; }
		public abstract void Run ();
	}
}

namespace Com.Vungle.Warren.Persistence {

	/// <summary>
	/// The Java persistence resource that IResourceInvoker implements.
	/// </summary>
	[Register ("com/vungle/warren/persistence/Resource", "", "Com.Vungle.Warren.Persistence.IResourceInvoker")]
	public partial interface IResource : IJavaObject {
		/// <summary>
		/// Each implementer supplies both members; nothing in this file calls them.
		/// </summary>
		string Id { get; }
		byte[] ToByteArray ();
	}
}

namespace Com.Vungle.Warren.UI {

	[Register ("com/vungle/warren/ui/JavascriptBridge", DoNotGenerateAcw=true)]
	public partial class JavascriptBridge : global::Java.Lang.Object {

		[Register ("com/vungle/warren/ui/JavascriptBridge$ActionHandler", "", "")]
		public partial interface IActionHandler : IJavaObject {
		}
	}

	public partial class VungleWebClient {

		/// <summary>
		/// The Java delegate that IMRAIDDelegateInvoker implements and SetMRAIDDelegate takes.
		/// </summary>
		[Register ("com/vungle/warren/ui/VungleWebClient$MRAIDDelegate", "", "Com.Vungle.Warren.UI.VungleWebClient/IMRAIDDelegateInvoker")]
		public partial interface IMRAIDDelegate : IJavaObject {
		}
	}
}

namespace Com.Vungle.Warren.Presenter {

	public partial class ErrorEventArgs : global::System.EventArgs {
		/// <summary>
		/// The Throwable is stored as given, with no null check.
		/// </summary>
		public ErrorEventArgs (global::Java.Lang.Throwable p0)
		{
			this.p0 = p0;
		}

		/// <summary>
		/// Set once in the constructor and exposed read-only through P0.
		/// </summary>
		global::Java.Lang.Throwable p0;
		public global::Java.Lang.Throwable P0 => p0;
	}

	public partial class NextEventArgs : global::System.EventArgs {
		/// <summary>
		/// Both strings are stored in Java argument order, without checks.
		/// </summary>
		public NextEventArgs (string p0, string p1)
		{
			this.p0 = p0;
			this.p1 = p1;
		}

		string p0;
		public string P0 => p0;
		string p1;
		public string P1 => p1;
	}

	/// <summary>
	/// Turns the presenter's Java event listener calls into the Error and Next events of its
	/// sender.
	/// </summary>
	[Register ("mono/com/vungle/warren/presenter/AdvertisementPresenter_EventListenerImplementor")]
	internal sealed partial class IAdvertisementPresenterEventListenerImplementor : global::Java.Lang.Object, IAdvertisementPresenterEventListener {

		/// <summary>
		/// Passed as the source to every handler, instead of this implementor.
		/// </summary>
		object sender;

		public IAdvertisementPresenterEventListenerImplementor (object sender)
		{
			this.sender = sender;
		}

		/// <summary>
		/// A public field rather than an event, so subscribers assign or combine the delegate
		/// directly; it is null when nothing is subscribed.
		/// </summary>
		public EventHandler<ErrorEventArgs> OnErrorHandler;

		public void OnError (global::Java.Lang.Throwable p0)
		{
			// With no handler set, the null-conditional call turns a Java callback into a no-op
			// and does not throw.
			OnErrorHandler?.Invoke (sender, new ErrorEventArgs (p0));
		}

		public EventHandler<NextEventArgs> OnNextHandler;

		public void OnNext (string p0, string p1)
		{
			// A new NextEventArgs is built on each call, keeping p0 and p1 in their Java order.
			OnNextHandler?.Invoke (sender, new NextEventArgs (p0, p1));
		}

		/// <summary>
		/// Returns true when both handler fields are null, meaning a callback from Java would reach
		/// no managed code.
		/// </summary>
		internal static bool __IsEmpty (IAdvertisementPresenterEventListenerImplementor value)
		{
			// A null value throws NullReferenceException here, because value is not checked.
			return value.OnErrorHandler == null && value.OnNextHandler == null;
		}
	}
}
