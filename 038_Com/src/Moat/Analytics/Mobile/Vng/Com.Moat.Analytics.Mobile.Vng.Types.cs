/*
 * Two Java enum types get managed wrapper classes here, each built from a Java reference that the
 * runtime already holds.
 */
using System;
using Android.Runtime;

namespace Com.Moat.Analytics.Mobile.Vng {

	// Bind the tracker SDK's Java enums that MoatAdEvent and the display tracker take.

	[Register ("com/moat/analytics/mobile/vng/MoatAdEventType", DoNotGenerateAcw=true)]
	public sealed partial class MoatAdEventType : global::Java.Lang.Enum {
		/// <summary>
		/// Internal, so managed code cannot create constants; transfer tells whether the wrapper
		/// now owns the handle.
		/// </summary>
		internal MoatAdEventType (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) { }
	}

	[Register ("com/moat/analytics/mobile/vng/NativeDisplayTracker$MoatUserInteractionType", DoNotGenerateAcw=true)]
	public sealed partial class NativeDisplayTrackerMoatUserInteractionType : global::Java.Lang.Enum {
		internal NativeDisplayTrackerMoatUserInteractionType (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) { }
	}
}
