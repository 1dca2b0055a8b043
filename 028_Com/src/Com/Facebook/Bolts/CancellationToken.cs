using Android.Runtime;

namespace Com.Facebook.Bolts {

	/// <summary>
	/// Binds the Java cancellation token that Task's calls take; nothing here calls its members.
	/// </summary>
	[Register ("com/facebook/bolts/CancellationToken", DoNotGenerateAcw=true)]
	public sealed partial class CancellationToken : global::Java.Lang.Object {
	}
}
