using System;
using Android.Runtime;

namespace Com.Facebook.Login {

	/// <summary>
	/// Binds the Java enum of the app a login dialog targets, which WebDialog.NewInstance takes.
	/// </summary>
	[Register ("com/facebook/login/LoginTargetApp", DoNotGenerateAcw=true)]
	public sealed partial class LoginTargetApp : global::Java.Lang.Enum {
		internal LoginTargetApp (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) { }
	}
}
