using Android.Runtime;

namespace Com.Facebook.Bolts {

	/// <summary>
	/// Binds the Java continuation that Task's continueWith and continueWhile take; nothing here
	/// calls its members.
	/// </summary>
	[Register ("com/facebook/bolts/Continuation", "", "")]
	[global::Java.Interop.JavaTypeParameters (new string [] {"TTaskResult", "TContinuationResult"})]
	public partial interface IContinuation : IJavaObject {
	}
}
