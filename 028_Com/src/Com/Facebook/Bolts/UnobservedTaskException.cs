using Android.Runtime;

namespace Com.Facebook.Bolts {

	/// <summary>
	/// Binds the Java exception that Task hands its unobserved-exception handler.
	/// </summary>
	[Register ("com/facebook/bolts/UnobservedTaskException", DoNotGenerateAcw=true)]
	public partial class UnobservedTaskException : global::Java.Lang.RuntimeException {
	}
}
