/*
 * Declares the extended listener interface, which adds click and placement-state callbacks to
 * IUnityAdsListener, and an internal invoker that wraps a Java object implementing it. Calls run
 * in two directions. From Java to managed code, the runtime calls the static handler getters named
 * in the Register attributes; each returns a cached delegate to an n_ method, which finds the
 * managed peer, converts the arguments and calls the interface method. From managed code to Java,
 * the public methods look up the Java method ID once per instance against class_ref, pack the
 * arguments into a stack JValue array and call the Java method. The constructor takes a global
 * class reference and Dispose releases it, so calls are valid only between those two points.
 */
using System;
using Android.Runtime;
using Com.Unity3d.Ads;
using Java.Interop;


namespace Com.Unity3d.Ads.Mediation {

	/// <summary>
	/// Inherits the four base callbacks, so an implementation must supply all six; the invoker
	/// below implements each of them against the wrapped Java object.
	/// </summary>
	[global::Android.Runtime.Register ("com/unity3d/ads/mediation/IUnityAdsExtendedListener", "", "Com.Unity3d.Ads.Mediation.IUnityAdsExtendedListenerInvoker")]
	public interface IUnityAdsExtendedListener : global::Com.Unity3d.Ads.IUnityAdsListener, IJavaObject, IDisposable {

		[global::Android.Runtime.Register ("onUnityAdsClick", "(Ljava/lang/String;)V", "GetOnUnityAdsClick_Ljava_lang_String_Handler:Com.Unity3d.Ads.Mediation.IUnityAdsExtendedListenerInvoker, IronSourceUnityAdsAdapter-Android_v4.1.3")]
		void OnUnityAdsClick (string p0);

		/// <summary>
		/// Both p1 and p2 are UnityAds$PlacementState objects, so the descriptor lists that type
		/// twice; every marshalling step below keeps them in the same order.
		/// </summary>
		[global::Android.Runtime.Register ("onUnityAdsPlacementStateChanged", "(Ljava/lang/String;Lcom/unity3d/ads/UnityAds$PlacementState;Lcom/unity3d/ads/UnityAds$PlacementState;)V", "GetOnUnityAdsPlacementStateChanged_Ljava_lang_String_Lcom_unity3d_ads_UnityAds_PlacementState_Lcom_unity3d_ads_UnityAds_PlacementState_Handler:Com.Unity3d.Ads.Mediation.IUnityAdsExtendedListenerInvoker, IronSourceUnityAdsAdapter-Android_v4.1.3")]
		void OnUnityAdsPlacementStateChanged (string p0, global::Com.Unity3d.Ads.UnityAds.PlacementState p1, global::Com.Unity3d.Ads.UnityAds.PlacementState p2);

	}

	/// <summary>
	/// Wraps an existing Java object that implements the interface so managed code can call it.
	/// DoNotGenerateAcw means no Java callable wrapper class is created for this type, because the
	/// Java object it wraps already exists.
	/// </summary>
	[global::Android.Runtime.Register ("com/unity3d/ads/mediation/IUnityAdsExtendedListener", DoNotGenerateAcw=true)]
	internal class IUnityAdsExtendedListenerInvoker : global::Java.Lang.Object, global::Com.Unity3d.Ads.Mediation.IUnityAdsExtendedListener {
		/// <summary>
		/// Class handle for the interface itself, taken from _members; only Validate uses it, to
		/// check that a handle implements the interface.
		/// </summary>
		static IntPtr java_class_ref {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}
		/// <summary>
		/// Global reference to the concrete class of the wrapped object. The constructor takes it
		/// and Dispose releases it, and every method ID lookup uses it, so it must be non-zero
		/// whenever a call is made.
		/// </summary>
		IntPtr class_ref;

		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		/// <summary>
		/// Uses the wrapped object's own class rather than the interface class, the same class the
		/// method ID lookups use.
		/// </summary>
		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Returns the managed peer for handle; transfer says whether the caller's reference passes
		/// to the peer or stays with the caller.
		/// </summary>
		public static  global::Com.Unity3d.Ads.Mediation.IUnityAdsExtendedListener GetObject (IntPtr handle, JniHandleOwnership transfer)
		{
			return global::Java.Lang.Object.GetObject<global::Com.Unity3d.Ads.Mediation.IUnityAdsExtendedListener> (handle, transfer);
		}

		/// <summary>
		/// This runs before the base constructor because it is evaluated as the base argument. A
		/// handle whose object does not implement the interface throws InvalidCastException, naming
		/// the object's actual Java class, before any wrapper is set up; a matching handle is
		/// returned unchanged.
		/// </summary>
		static IntPtr Validate (IntPtr handle)
		{
			if (!JNIEnv.IsInstanceOf (handle, java_class_ref))
				throw new InvalidCastException (string.Format ("Unable to convert instance of type '{0}' to type '{1}'.",
						JNIEnv.GetClassNameFromInstance (handle), "com.unity3d.ads.mediation.IUnityAdsExtendedListener"));
			return handle;
		}

		/// <summary>
		/// Deletes the class reference at most once: zeroing it after the delete makes a second
		/// Dispose skip it. The base then releases the object handle.
		/// </summary>
		protected override void Dispose (bool disposing)
		{
			if (this.class_ref != IntPtr.Zero)
				JNIEnv.DeleteGlobalRef (this.class_ref);
			this.class_ref = IntPtr.Zero;
			base.Dispose (disposing);
		}

		/// <summary>
		/// The base constructor has already set Handle, so its class can be queried here.
		/// GetObjectClass returns a local reference, which is promoted to a global one so it
		/// outlives the current JNI frame, and the local one is then freed at once.
		/// </summary>
		public IUnityAdsExtendedListenerInvoker (IntPtr handle, JniHandleOwnership transfer) : base (Validate (handle), transfer)
		{
			IntPtr local_ref = JNIEnv.GetObjectClass (Handle);
			this.class_ref = JNIEnv.NewGlobalRef (local_ref);
			JNIEnv.DeleteLocalRef (local_ref);
		}

		/// <summary>
		/// Cached delegate for the Java-to-managed click callback; keeping it in a static field
		/// means it is created once and stays reachable while Java may call it.
		/// </summary>
		static Delegate cb_onUnityAdsClick_Ljava_lang_String_;
#pragma warning disable 0169
		/// <summary>
		/// The runtime finds this method by name from the Register string on the interface method.
		/// It builds the delegate around n_OnUnityAdsClick on the first request and returns the
		/// cached one after that.
		/// </summary>
		static Delegate GetOnUnityAdsClick_Ljava_lang_String_Handler ()
		{
			if (cb_onUnityAdsClick_Ljava_lang_String_ == null)
				cb_onUnityAdsClick_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_OnUnityAdsClick_Ljava_lang_String_);
			return cb_onUnityAdsClick_Ljava_lang_String_;
		}

		/// <summary>
		/// Entry point for Java calls; the three pointers are the JNI environment, the Java object
		/// and the String argument. Both handles belong to the JNI caller, so DoNotTransfer leaves
		/// them undeleted, and the managed peer of the Java object then receives the converted
		/// string.
		/// </summary>
		static void n_OnUnityAdsClick_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::Com.Unity3d.Ads.Mediation.IUnityAdsExtendedListener __this = global::Java.Lang.Object.GetObject<global::Com.Unity3d.Ads.Mediation.IUnityAdsExtendedListener> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			string p0 = JNIEnv.GetString (native_p0, JniHandleOwnership.DoNotTransfer);
			__this.OnUnityAdsClick (p0);
		}
#pragma warning restore 0169

		/// <summary>
		/// Method ID cached per instance, looked up on class_ref the first time the method is
		/// called.
		/// </summary>
		IntPtr id_onUnityAdsClick_Ljava_lang_String_;
		/// <summary>
		/// The string becomes a new Java local reference, travels in a one-slot JValue array on the
		/// stack, and is deleted after the call returns, so repeated calls do not fill the local
		/// reference table.
		/// </summary>
		public unsafe void OnUnityAdsClick (string p0)
		{
			if (id_onUnityAdsClick_Ljava_lang_String_ == IntPtr.Zero)
				id_onUnityAdsClick_Ljava_lang_String_ = JNIEnv.GetMethodID (class_ref, "onUnityAdsClick", "(Ljava/lang/String;)V");
			IntPtr native_p0 = JNIEnv.NewString (p0);
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (native_p0);
			JNIEnv.CallVoidMethod  (Handle, id_onUnityAdsClick_Ljava_lang_String_, __args);
			JNIEnv.DeleteLocalRef (native_p0);
		}

		static Delegate cb_onUnityAdsPlacementStateChanged_Ljava_lang_String_Lcom_unity3d_ads_UnityAds_PlacementState_Lcom_unity3d_ads_UnityAds_PlacementState_;
#pragma warning disable 0169
		/// <summary>
		/// Same lazy pattern as the click handler, but with a five-pointer delegate: environment,
		/// object, String and the two PlacementState objects.
		/// </summary>
		static Delegate GetOnUnityAdsPlacementStateChanged_Ljava_lang_String_Lcom_unity3d_ads_UnityAds_PlacementState_Lcom_unity3d_ads_UnityAds_PlacementState_Handler ()
		{
			if (cb_onUnityAdsPlacementStateChanged_Ljava_lang_String_Lcom_unity3d_ads_UnityAds_PlacementState_Lcom_unity3d_ads_UnityAds_PlacementState_ == null)
				cb_onUnityAdsPlacementStateChanged_Ljava_lang_String_Lcom_unity3d_ads_UnityAds_PlacementState_Lcom_unity3d_ads_UnityAds_PlacementState_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr, IntPtr, IntPtr>) n_OnUnityAdsPlacementStateChanged_Ljava_lang_String_Lcom_unity3d_ads_UnityAds_PlacementState_Lcom_unity3d_ads_UnityAds_PlacementState_);
			return cb_onUnityAdsPlacementStateChanged_Ljava_lang_String_Lcom_unity3d_ads_UnityAds_PlacementState_Lcom_unity3d_ads_UnityAds_PlacementState_;
		}

		static void n_OnUnityAdsPlacementStateChanged_Ljava_lang_String_Lcom_unity3d_ads_UnityAds_PlacementState_Lcom_unity3d_ads_UnityAds_PlacementState_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, IntPtr native_p1, IntPtr native_p2)
		{
			global::Com.Unity3d.Ads.Mediation.IUnityAdsExtendedListener __this = global::Java.Lang.Object.GetObject<global::Com.Unity3d.Ads.Mediation.IUnityAdsExtendedListener> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			string p0 = JNIEnv.GetString (native_p0, JniHandleOwnership.DoNotTransfer);
			// The enum values arrive as Java objects and are wrapped as managed PlacementState
			// peers without taking ownership of their handles.
			global::Com.Unity3d.Ads.UnityAds.PlacementState p1 = global::Java.Lang.Object.GetObject<global::Com.Unity3d.Ads.UnityAds.PlacementState> (native_p1, JniHandleOwnership.DoNotTransfer);
			global::Com.Unity3d.Ads.UnityAds.PlacementState p2 = global::Java.Lang.Object.GetObject<global::Com.Unity3d.Ads.UnityAds.PlacementState> (native_p2, JniHandleOwnership.DoNotTransfer);
			__this.OnUnityAdsPlacementStateChanged (p0, p1, p2);
		}
#pragma warning restore 0169

		IntPtr id_onUnityAdsPlacementStateChanged_Ljava_lang_String_Lcom_unity3d_ads_UnityAds_PlacementState_Lcom_unity3d_ads_UnityAds_PlacementState_;
		/// <summary>
		/// Only the string needs a new local reference, so only native_p0 is deleted afterwards.
		/// The two PlacementState arguments reuse their existing handles, and a null argument is
		/// sent as IntPtr.Zero, which Java receives as null.
		/// </summary>
		public unsafe void OnUnityAdsPlacementStateChanged (string p0, global::Com.Unity3d.Ads.UnityAds.PlacementState p1, global::Com.Unity3d.Ads.UnityAds.PlacementState p2)
		{
			if (id_onUnityAdsPlacementStateChanged_Ljava_lang_String_Lcom_unity3d_ads_UnityAds_PlacementState_Lcom_unity3d_ads_UnityAds_PlacementState_ == IntPtr.Zero)
				id_onUnityAdsPlacementStateChanged_Ljava_lang_String_Lcom_unity3d_ads_UnityAds_PlacementState_Lcom_unity3d_ads_UnityAds_PlacementState_ = JNIEnv.GetMethodID (class_ref, "onUnityAdsPlacementStateChanged", "(Ljava/lang/String;Lcom/unity3d/ads/UnityAds$PlacementState;Lcom/unity3d/ads/UnityAds$PlacementState;)V");
			IntPtr native_p0 = JNIEnv.NewString (p0);
			JValue* __args = stackalloc JValue [3];
			__args [0] = new JValue (native_p0);
			__args [1] = new JValue (p1 == null ? IntPtr.Zero : ((global::Java.Lang.Object) p1).Handle);
			__args [2] = new JValue (p2 == null ? IntPtr.Zero : ((global::Java.Lang.Object) p2).Handle);
			JNIEnv.CallVoidMethod  (Handle, id_onUnityAdsPlacementStateChanged_Ljava_lang_String_Lcom_unity3d_ads_UnityAds_PlacementState_Lcom_unity3d_ads_UnityAds_PlacementState_, __args);
			JNIEnv.DeleteLocalRef (native_p0);
		}

		static Delegate cb_onUnityAdsError_Lcom_unity3d_ads_UnityAds_UnityAdsError_Ljava_lang_String_;
#pragma warning disable 0169
		static Delegate GetOnUnityAdsError_Lcom_unity3d_ads_UnityAds_UnityAdsError_Ljava_lang_String_Handler ()
		{
			if (cb_onUnityAdsError_Lcom_unity3d_ads_UnityAds_UnityAdsError_Ljava_lang_String_ == null)
				cb_onUnityAdsError_Lcom_unity3d_ads_UnityAds_UnityAdsError_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr, IntPtr>) n_OnUnityAdsError_Lcom_unity3d_ads_UnityAds_UnityAdsError_Ljava_lang_String_);
			return cb_onUnityAdsError_Lcom_unity3d_ads_UnityAds_UnityAdsError_Ljava_lang_String_;
		}

		/// <summary>
		/// Argument order differs from the other callbacks: the error object comes first and the
		/// String second, as in the JNI descriptor.
		/// </summary>
		static void n_OnUnityAdsError_Lcom_unity3d_ads_UnityAds_UnityAdsError_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, IntPtr native_p1)
		{
			global::Com.Unity3d.Ads.Mediation.IUnityAdsExtendedListener __this = global::Java.Lang.Object.GetObject<global::Com.Unity3d.Ads.Mediation.IUnityAdsExtendedListener> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Com.Unity3d.Ads.UnityAds.UnityAdsError p0 = global::Java.Lang.Object.GetObject<global::Com.Unity3d.Ads.UnityAds.UnityAdsError> (native_p0, JniHandleOwnership.DoNotTransfer);
			string p1 = JNIEnv.GetString (native_p1, JniHandleOwnership.DoNotTransfer);
			__this.OnUnityAdsError (p0, p1);
		}
#pragma warning restore 0169

		IntPtr id_onUnityAdsError_Lcom_unity3d_ads_UnityAds_UnityAdsError_Ljava_lang_String_;
		public unsafe void OnUnityAdsError (global::Com.Unity3d.Ads.UnityAds.UnityAdsError p0, string p1)
		{
			if (id_onUnityAdsError_Lcom_unity3d_ads_UnityAds_UnityAdsError_Ljava_lang_String_ == IntPtr.Zero)
				id_onUnityAdsError_Lcom_unity3d_ads_UnityAds_UnityAdsError_Ljava_lang_String_ = JNIEnv.GetMethodID (class_ref, "onUnityAdsError", "(Lcom/unity3d/ads/UnityAds$UnityAdsError;Ljava/lang/String;)V");
			// Here the String is the second argument, so native_p1 is the only local reference
			// created and deleted. The error object's handle is passed as it is, or as IntPtr.Zero
			// when it is null.
			IntPtr native_p1 = JNIEnv.NewString (p1);
			JValue* __args = stackalloc JValue [2];
			__args [0] = new JValue (p0 == null ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
			__args [1] = new JValue (native_p1);
			JNIEnv.CallVoidMethod  (Handle, id_onUnityAdsError_Lcom_unity3d_ads_UnityAds_UnityAdsError_Ljava_lang_String_, __args);
			JNIEnv.DeleteLocalRef (native_p1);
		}

		static Delegate cb_onUnityAdsFinish_Ljava_lang_String_Lcom_unity3d_ads_UnityAds_FinishState_;
#pragma warning disable 0169
		static Delegate GetOnUnityAdsFinish_Ljava_lang_String_Lcom_unity3d_ads_UnityAds_FinishState_Handler ()
		{
			if (cb_onUnityAdsFinish_Ljava_lang_String_Lcom_unity3d_ads_UnityAds_FinishState_ == null)
				cb_onUnityAdsFinish_Ljava_lang_String_Lcom_unity3d_ads_UnityAds_FinishState_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr, IntPtr>) n_OnUnityAdsFinish_Ljava_lang_String_Lcom_unity3d_ads_UnityAds_FinishState_);
			return cb_onUnityAdsFinish_Ljava_lang_String_Lcom_unity3d_ads_UnityAds_FinishState_;
		}

		static void n_OnUnityAdsFinish_Ljava_lang_String_Lcom_unity3d_ads_UnityAds_FinishState_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, IntPtr native_p1)
		{
			global::Com.Unity3d.Ads.Mediation.IUnityAdsExtendedListener __this = global::Java.Lang.Object.GetObject<global::Com.Unity3d.Ads.Mediation.IUnityAdsExtendedListener> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			string p0 = JNIEnv.GetString (native_p0, JniHandleOwnership.DoNotTransfer);
			// FinishState is wrapped the same way as PlacementState, as a managed peer of the Java
			// enum object, without taking ownership.
			global::Com.Unity3d.Ads.UnityAds.FinishState p1 = global::Java.Lang.Object.GetObject<global::Com.Unity3d.Ads.UnityAds.FinishState> (native_p1, JniHandleOwnership.DoNotTransfer);
			__this.OnUnityAdsFinish (p0, p1);
		}
#pragma warning restore 0169

		IntPtr id_onUnityAdsFinish_Ljava_lang_String_Lcom_unity3d_ads_UnityAds_FinishState_;
		/// <summary>
		/// Marshals like OnUnityAdsPlacementStateChanged but with one enum argument: the string
		/// gets a local reference that is freed after the call, and a null FinishState goes to Java
		/// as IntPtr.Zero.
		/// </summary>
		public unsafe void OnUnityAdsFinish (string p0, global::Com.Unity3d.Ads.UnityAds.FinishState p1)
		{
			if (id_onUnityAdsFinish_Ljava_lang_String_Lcom_unity3d_ads_UnityAds_FinishState_ == IntPtr.Zero)
				id_onUnityAdsFinish_Ljava_lang_String_Lcom_unity3d_ads_UnityAds_FinishState_ = JNIEnv.GetMethodID (class_ref, "onUnityAdsFinish", "(Ljava/lang/String;Lcom/unity3d/ads/UnityAds$FinishState;)V");
			IntPtr native_p0 = JNIEnv.NewString (p0);
			JValue* __args = stackalloc JValue [2];
			__args [0] = new JValue (native_p0);
			__args [1] = new JValue (p1 == null ? IntPtr.Zero : ((global::Java.Lang.Object) p1).Handle);
			JNIEnv.CallVoidMethod  (Handle, id_onUnityAdsFinish_Ljava_lang_String_Lcom_unity3d_ads_UnityAds_FinishState_, __args);
			JNIEnv.DeleteLocalRef (native_p0);
		}

		static Delegate cb_onUnityAdsReady_Ljava_lang_String_;
#pragma warning disable 0169
		/// <summary>
		/// The ready and start handlers follow the click pattern exactly and differ only in the
		/// Java method name, so their delegate types and marshalling stay identical.
		/// </summary>
		static Delegate GetOnUnityAdsReady_Ljava_lang_String_Handler ()
		{
			if (cb_onUnityAdsReady_Ljava_lang_String_ == null)
				cb_onUnityAdsReady_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_OnUnityAdsReady_Ljava_lang_String_);
			return cb_onUnityAdsReady_Ljava_lang_String_;
		}

		static void n_OnUnityAdsReady_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::Com.Unity3d.Ads.Mediation.IUnityAdsExtendedListener __this = global::Java.Lang.Object.GetObject<global::Com.Unity3d.Ads.Mediation.IUnityAdsExtendedListener> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			string p0 = JNIEnv.GetString (native_p0, JniHandleOwnership.DoNotTransfer);
			__this.OnUnityAdsReady (p0);
		}
#pragma warning restore 0169

		IntPtr id_onUnityAdsReady_Ljava_lang_String_;
		public unsafe void OnUnityAdsReady (string p0)
		{
			if (id_onUnityAdsReady_Ljava_lang_String_ == IntPtr.Zero)
				id_onUnityAdsReady_Ljava_lang_String_ = JNIEnv.GetMethodID (class_ref, "onUnityAdsReady", "(Ljava/lang/String;)V");
			IntPtr native_p0 = JNIEnv.NewString (p0);
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (native_p0);
			JNIEnv.CallVoidMethod  (Handle, id_onUnityAdsReady_Ljava_lang_String_, __args);
			JNIEnv.DeleteLocalRef (native_p0);
		}

		static Delegate cb_onUnityAdsStart_Ljava_lang_String_;
#pragma warning disable 0169
		static Delegate GetOnUnityAdsStart_Ljava_lang_String_Handler ()
		{
			if (cb_onUnityAdsStart_Ljava_lang_String_ == null)
				cb_onUnityAdsStart_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_OnUnityAdsStart_Ljava_lang_String_);
			return cb_onUnityAdsStart_Ljava_lang_String_;
		}

		static void n_OnUnityAdsStart_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::Com.Unity3d.Ads.Mediation.IUnityAdsExtendedListener __this = global::Java.Lang.Object.GetObject<global::Com.Unity3d.Ads.Mediation.IUnityAdsExtendedListener> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			string p0 = JNIEnv.GetString (native_p0, JniHandleOwnership.DoNotTransfer);
			__this.OnUnityAdsStart (p0);
		}
#pragma warning restore 0169

		IntPtr id_onUnityAdsStart_Ljava_lang_String_;
		/// <summary>
		/// Like OnUnityAdsReady, this passes one String and frees its local reference after the
		/// call.
		/// </summary>
		public unsafe void OnUnityAdsStart (string p0)
		{
			if (id_onUnityAdsStart_Ljava_lang_String_ == IntPtr.Zero)
				id_onUnityAdsStart_Ljava_lang_String_ = JNIEnv.GetMethodID (class_ref, "onUnityAdsStart", "(Ljava/lang/String;)V");
			IntPtr native_p0 = JNIEnv.NewString (p0);
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (native_p0);
			JNIEnv.CallVoidMethod  (Handle, id_onUnityAdsStart_Ljava_lang_String_, __args);
			JNIEnv.DeleteLocalRef (native_p0);
		}

		/// <summary>
		/// Binds the interface's JNI name to this invoker type. java_class_ref, JniPeerMembers and
		/// ThresholdType all read from it, and as a static readonly field it is initialized before
		/// any of them first reads it.
		/// </summary>
		internal static readonly JniPeerMembers _members = new JniPeerMembers ("com/unity3d/ads/mediation/IUnityAdsExtendedListener", typeof (IUnityAdsExtendedListenerInvoker));
	}

}
