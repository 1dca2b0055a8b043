using System;
using Android.Runtime;

namespace Com.Unity3d.Services {
	/// <summary>
	/// Binds the SDK's services class for the error enum that IUnityServicesListener passes.
	/// </summary>
	[Register ("com/unity3d/services/UnityServices", DoNotGenerateAcw=true)]
	public sealed partial class UnityServices : Java.Lang.Object {

		[Register ("com/unity3d/services/UnityServices$UnityServicesError", DoNotGenerateAcw=true)]
		public sealed class UnityServicesError : Java.Lang.Enum {
			internal UnityServicesError (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) { }
		}
	}
}
