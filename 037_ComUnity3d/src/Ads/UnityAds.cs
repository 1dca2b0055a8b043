/*
 * Xamarin.Android bindings map the Java enums nested in the SDK's entry class to managed types, so
 * that values passed from Java arrive as typed objects; DoNotGenerateAcw marks them as existing
 * Java types that need no generated wrapper.
 */
using System;
using Android.Runtime;

namespace Com.Unity3d.Ads {
	/// <summary>
	/// Binds the SDK's entry class for the Java enums that the listeners pass; nothing calls its
	/// members.
	/// </summary>
	[Register ("com/unity3d/ads/UnityAds", DoNotGenerateAcw=true)]
	public sealed partial class UnityAds : Java.Lang.Object {

		[Register ("com/unity3d/ads/UnityAds$PlacementState", DoNotGenerateAcw=true)]
		public sealed class PlacementState : Java.Lang.Enum {
			/// <summary>
			/// The runtime wraps an existing Java object through this (IntPtr, JniHandleOwnership)
			/// constructor; transfer says whether the wrapper takes over the JNI reference.
			/// </summary>
			internal PlacementState (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) { }
		}

		[Register ("com/unity3d/ads/UnityAds$UnityAdsError", DoNotGenerateAcw=true)]
		public sealed class UnityAdsError : Java.Lang.Enum {
			internal UnityAdsError (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) { }
		}

		[Register ("com/unity3d/ads/UnityAds$FinishState", DoNotGenerateAcw=true)]
		public sealed class FinishState : Java.Lang.Enum {
			internal FinishState (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) { }
		}
	}
}
