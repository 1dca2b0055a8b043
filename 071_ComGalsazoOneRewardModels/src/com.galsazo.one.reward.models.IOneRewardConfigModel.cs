/*
 * Exposes a Java interface of configuration getters to C#: four string values, four int values and
 * a list of status bracket models. Each `Register` attribute ties a property to its Java method
 * name and JNI signature, and names the handler used when Java calls a managed implementation. The
 * invoker class wraps a Java object that implements the interface. Its constructor checks the
 * object's class and keeps a global reference to it, and each getter looks up its method ID once,
 * then calls through JNI and converts the result. The static `n_` methods handle the reverse
 * direction, turning a managed property value into a JNI value for Java.
 */
using System;
using System.Collections.Generic;
using Android.Runtime;
using Java.Interop;

namespace Com.Galsazo.One.Reward.Models {
	// Metadata.xml XPath interface reference: path="/api/package[@name='com.galsazo.one.reward.models']/interface[@name='IOneRewardConfigModel']"
	[Register ("com/galsazo/one/reward/models/IOneRewardConfigModel", "", "Com.Galsazo.One.Reward.Models.IOneRewardConfigModelInvoker")]
	public partial interface IOneRewardConfigModel : IJavaObject {
		// Metadata.xml XPath method reference: path="/api/package[@name='com.galsazo.one.reward.models']/interface[@name='IOneRewardConfigModel']/method[@name='getCdnWebsiteUrl' and count(parameter)=0]"
		[Register ("getCdnWebsiteUrl", "()Ljava/lang/String;", "GetGetCdnWebsiteUrlHandler:Com.Galsazo.One.Reward.Models.IOneRewardConfigModelInvoker, OneReward.Android.Bindings")]
		string CdnWebsiteUrl { get; }

		// Metadata.xml XPath method reference: path="/api/package[@name='com.galsazo.one.reward.models']/interface[@name='IOneRewardConfigModel']/method[@name='getNewUserStatusPoints' and count(parameter)=0]"
		[Register ("getNewUserStatusPoints", "()I", "GetGetNewUserStatusPointsHandler:Com.Galsazo.One.Reward.Models.IOneRewardConfigModelInvoker, OneReward.Android.Bindings")]
		int NewUserStatusPoints { get; }

		// Metadata.xml XPath method reference: path="/api/package[@name='com.galsazo.one.reward.models']/interface[@name='IOneRewardConfigModel']/method[@name='getRetryBackoff' and count(parameter)=0]"
		[Register ("getRetryBackoff", "()I", "GetGetRetryBackoffHandler:Com.Galsazo.One.Reward.Models.IOneRewardConfigModelInvoker, OneReward.Android.Bindings")]
		int RetryBackoff { get; }

		// Metadata.xml XPath method reference: path="/api/package[@name='com.galsazo.one.reward.models']/interface[@name='IOneRewardConfigModel']/method[@name='getRewardCreditsCap' and count(parameter)=0]"
		[Register ("getRewardCreditsCap", "()I", "GetGetRewardCreditsCapHandler:Com.Galsazo.One.Reward.Models.IOneRewardConfigModelInvoker, OneReward.Android.Bindings")]
		int RewardCreditsCap { get; }

		// Metadata.xml XPath method reference: path="/api/package[@name='com.galsazo.one.reward.models']/interface[@name='IOneRewardConfigModel']/method[@name='getStatusChangeRetryCount' and count(parameter)=0]"
		[Register ("getStatusChangeRetryCount", "()I", "GetGetStatusChangeRetryCountHandler:Com.Galsazo.One.Reward.Models.IOneRewardConfigModelInvoker, OneReward.Android.Bindings")]
		int StatusChangeRetryCount { get; }

		// Metadata.xml XPath method reference: path="/api/package[@name='com.galsazo.one.reward.models']/interface[@name='IOneRewardConfigModel']/method[@name='getStatuses' and count(parameter)=0]"
		[Register ("getStatuses", "()Ljava/util/List;", "GetGetStatusesHandler:Com.Galsazo.One.Reward.Models.IOneRewardConfigModelInvoker, OneReward.Android.Bindings")]
		IList<IStatusBracketModel> Statuses { get; }

		// Metadata.xml XPath method reference: path="/api/package[@name='com.galsazo.one.reward.models']/interface[@name='IOneRewardConfigModel']/method[@name='getTrApiKey' and count(parameter)=0]"
		[Register ("getTrApiKey", "()Ljava/lang/String;", "GetGetTrApiKeyHandler:Com.Galsazo.One.Reward.Models.IOneRewardConfigModelInvoker, OneReward.Android.Bindings")]
		string TrApiKey { get; }

		// Metadata.xml XPath method reference: path="/api/package[@name='com.galsazo.one.reward.models']/interface[@name='IOneRewardConfigModel']/method[@name='getTrUrl' and count(parameter)=0]"
		[Register ("getTrUrl", "()Ljava/lang/String;", "GetGetTrUrlHandler:Com.Galsazo.One.Reward.Models.IOneRewardConfigModelInvoker, OneReward.Android.Bindings")]
		string TrUrl { get; }

		// Metadata.xml XPath method reference: path="/api/package[@name='com.galsazo.one.reward.models']/interface[@name='IOneRewardConfigModel']/method[@name='getTrVersion' and count(parameter)=0]"
		[Register ("getTrVersion", "()Ljava/lang/String;", "GetGetTrVersionHandler:Com.Galsazo.One.Reward.Models.IOneRewardConfigModelInvoker, OneReward.Android.Bindings")]
		string TrVersion { get; }

	}

	// Metadata.xml XPath interface reference: path="/api/package[@name='com.galsazo.one.reward.models']/interface[@name='IOneRewardConfigModel']"
	[global::Android.Runtime.Register ("com/galsazo/one/reward/models/IOneRewardConfigModel", DoNotGenerateAcw=true)]
	internal class IOneRewardConfigModelInvoker : Java.Lang.Object, IOneRewardConfigModel {
		/// <summary>
		/// Global reference to the wrapped object's runtime class. It is set in the constructor,
		/// used to resolve every method ID, and deleted in Dispose.
		/// </summary>
		IntPtr class_ref;

		/// <summary>
		/// JNI class of the Java interface itself, taken from `_members`. Validate tests the
		/// incoming object against it.
		/// </summary>
		static IntPtr java_class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		/// <summary>
		/// Hands the base class the peer members declared at the bottom of the class, so JNI
		/// lookups use the interface's type name.
		/// </summary>
		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		/// <summary>
		/// Reports the object's runtime class and not the interface class, so the base class works
		/// against the class that actually implements the methods.
		/// </summary>
		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		/// <summary>
		/// The managed type recorded in `_members`, which is this invoker type.
		/// </summary>
		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Wraps a raw JNI handle as the interface. `transfer` says whether the wrapper takes over
		/// the JNI reference or leaves it with the caller.
		/// </summary>
		public static IOneRewardConfigModel GetObject (IntPtr handle, JniHandleOwnership transfer)
		{
			return global::Java.Lang.Object.GetObject<IOneRewardConfigModel> (handle, transfer);
		}

		/// <summary>
		/// Runs inside the constructor's base call, before any wrapper state exists. If the object
		/// does not implement the Java interface, it throws InvalidCastException naming the
		/// object's real Java class, so no invoker is built around a mismatched object.
		/// </summary>
		static IntPtr Validate (IntPtr handle)
		{
			// IsInstanceOf also accepts subclasses and other implementers, not only one exact
			// class.
			if (!JNIEnv.IsInstanceOf (handle, java_class_ref))
				throw new InvalidCastException (string.Format ("Unable to convert instance of type '{0}' to type '{1}'.",
						JNIEnv.GetClassNameFromInstance (handle), "com.galsazo.one.reward.models.IOneRewardConfigModel"));
			return handle;
		}

		/// <summary>
		/// Releases the cached class reference before the base class releases the object handle.
		/// </summary>
		protected override void Dispose (bool disposing)
		{
			// The zero check makes a repeat Dispose harmless. The first call deletes the reference
			// and stores zero, and a second call finds zero and skips the delete.
			if (this.class_ref != IntPtr.Zero)
				JNIEnv.DeleteGlobalRef (this.class_ref);
			this.class_ref = IntPtr.Zero;
			base.Dispose (disposing);
		}

		/// <summary>
		/// `Validate(handle)` runs before the base constructor takes the handle, so a failed check
		/// never creates a wrapper.
		/// </summary>
		public IOneRewardConfigModelInvoker (IntPtr handle, JniHandleOwnership transfer) : base (Validate (handle), transfer)
		{
			// GetObjectClass returns a local reference that is only valid for the current native
			// frame.
			IntPtr local_ref = JNIEnv.GetObjectClass (((global::Java.Lang.Object) this).Handle);
			// Promoting it to a global reference keeps it valid for later getter calls on this
			// instance.
			this.class_ref = JNIEnv.NewGlobalRef (local_ref);
			// The local reference is no longer needed once the global one exists. Deleting it
			// keeps the local reference table from growing.
			JNIEnv.DeleteLocalRef (local_ref);
		}

		/// <summary>
		/// One delegate per Java method, shared by every instance and created on first request.
		/// </summary>
		static Delegate cb_getCdnWebsiteUrl;
#pragma warning disable 0169
		/// <summary>
		/// Called through the handler name in the matching `Register` attribute string. It builds
		/// the delegate once and returns the cached one on later calls.
		/// </summary>
		static Delegate GetGetCdnWebsiteUrlHandler ()
		{
			if (cb_getCdnWebsiteUrl == null)
				cb_getCdnWebsiteUrl = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetCdnWebsiteUrl);
			return cb_getCdnWebsiteUrl;
		}

		/// <summary>
		/// Entry point when Java calls `getCdnWebsiteUrl` on a managed implementation.
		/// DoNotTransfer leaves ownership of `native__this` with the Java caller.
		/// </summary>
		static IntPtr n_GetCdnWebsiteUrl (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Galsazo.One.Reward.Models.IOneRewardConfigModel __this = global::Java.Lang.Object.GetObject<global::Com.Galsazo.One.Reward.Models.IOneRewardConfigModel> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// NewString creates a new Java string from the managed value and returns that handle
			// to Java.
			return JNIEnv.NewString (__this.CdnWebsiteUrl);
		}
#pragma warning restore 0169

		/// <summary>
		/// Per-instance cache of the JNI method ID. Zero means it has not been looked up yet.
		/// </summary>
		IntPtr id_getCdnWebsiteUrl;
		public unsafe string CdnWebsiteUrl {
			get {
				// The lookup runs against `class_ref`, the object's own class, and happens only on
				// the first read.
				if (id_getCdnWebsiteUrl == IntPtr.Zero)
					id_getCdnWebsiteUrl = JNIEnv.GetMethodID (class_ref, "getCdnWebsiteUrl", "()Ljava/lang/String;");
				// CallObjectMethod returns a local reference. GetString with TransferLocalRef
				// converts it to a C# string and deletes that reference, so repeated reads do not
				// leak local references.
				return JNIEnv.GetString (JNIEnv.CallObjectMethod  (((global::Java.Lang.Object) this).Handle, id_getCdnWebsiteUrl), JniHandleOwnership.TransferLocalRef);
			}
		}

		/// <summary>
		/// Cached callback delegate for `getNewUserStatusPoints`, built on first request the same
		/// way as the string callbacks.
		/// </summary>
		static Delegate cb_getNewUserStatusPoints;
#pragma warning disable 0169
		static Delegate GetGetNewUserStatusPointsHandler ()
		{
			if (cb_getNewUserStatusPoints == null)
				cb_getNewUserStatusPoints = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, int>) n_GetNewUserStatusPoints);
			return cb_getNewUserStatusPoints;
		}

		/// <summary>
		/// A Java `int` and a C# `int` are both 32-bit signed, so the value passes back with no
		/// conversion and no reference to free.
		/// </summary>
		static int n_GetNewUserStatusPoints (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Galsazo.One.Reward.Models.IOneRewardConfigModel __this = global::Java.Lang.Object.GetObject<global::Com.Galsazo.One.Reward.Models.IOneRewardConfigModel> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return __this.NewUserStatusPoints;
		}
#pragma warning restore 0169

		IntPtr id_getNewUserStatusPoints;
		public unsafe int NewUserStatusPoints {
			get {
				if (id_getNewUserStatusPoints == IntPtr.Zero)
					id_getNewUserStatusPoints = JNIEnv.GetMethodID (class_ref, "getNewUserStatusPoints", "()I");
				// CallIntMethod returns the primitive directly, so unlike the string getters there
				// is no handle to release.
				return JNIEnv.CallIntMethod  (((global::Java.Lang.Object) this).Handle, id_getNewUserStatusPoints);
			}
		}

		/// <summary>
		/// Same lazy-delegate pattern, for `getRetryBackoff`.
		/// </summary>
		static Delegate cb_getRetryBackoff;
#pragma warning disable 0169
		static Delegate GetGetRetryBackoffHandler ()
		{
			if (cb_getRetryBackoff == null)
				cb_getRetryBackoff = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, int>) n_GetRetryBackoff);
			return cb_getRetryBackoff;
		}

		/// <summary>
		/// Returns the managed implementation's value unchanged to the Java caller.
		/// </summary>
		static int n_GetRetryBackoff (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Galsazo.One.Reward.Models.IOneRewardConfigModel __this = global::Java.Lang.Object.GetObject<global::Com.Galsazo.One.Reward.Models.IOneRewardConfigModel> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return __this.RetryBackoff;
		}
#pragma warning restore 0169

		IntPtr id_getRetryBackoff;
		public unsafe int RetryBackoff {
			get {
				if (id_getRetryBackoff == IntPtr.Zero)
					id_getRetryBackoff = JNIEnv.GetMethodID (class_ref, "getRetryBackoff", "()I");
				// Reads the int through the method ID cached on first use.
				return JNIEnv.CallIntMethod  (((global::Java.Lang.Object) this).Handle, id_getRetryBackoff);
			}
		}

		/// <summary>
		/// Same lazy-delegate pattern, for `getRewardCreditsCap`.
		/// </summary>
		static Delegate cb_getRewardCreditsCap;
#pragma warning disable 0169
		static Delegate GetGetRewardCreditsCapHandler ()
		{
			if (cb_getRewardCreditsCap == null)
				cb_getRewardCreditsCap = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, int>) n_GetRewardCreditsCap);
			return cb_getRewardCreditsCap;
		}

		/// <summary>
		/// Returns the managed implementation's value unchanged to the Java caller.
		/// </summary>
		static int n_GetRewardCreditsCap (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Galsazo.One.Reward.Models.IOneRewardConfigModel __this = global::Java.Lang.Object.GetObject<global::Com.Galsazo.One.Reward.Models.IOneRewardConfigModel> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return __this.RewardCreditsCap;
		}
#pragma warning restore 0169

		IntPtr id_getRewardCreditsCap;
		public unsafe int RewardCreditsCap {
			get {
				if (id_getRewardCreditsCap == IntPtr.Zero)
					id_getRewardCreditsCap = JNIEnv.GetMethodID (class_ref, "getRewardCreditsCap", "()I");
				// Reads the int through the method ID cached on first use.
				return JNIEnv.CallIntMethod  (((global::Java.Lang.Object) this).Handle, id_getRewardCreditsCap);
			}
		}

		/// <summary>
		/// Same lazy-delegate pattern, for `getStatusChangeRetryCount`.
		/// </summary>
		static Delegate cb_getStatusChangeRetryCount;
#pragma warning disable 0169
		static Delegate GetGetStatusChangeRetryCountHandler ()
		{
			if (cb_getStatusChangeRetryCount == null)
				cb_getStatusChangeRetryCount = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, int>) n_GetStatusChangeRetryCount);
			return cb_getStatusChangeRetryCount;
		}

		/// <summary>
		/// Returns the managed implementation's value unchanged to the Java caller.
		/// </summary>
		static int n_GetStatusChangeRetryCount (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Galsazo.One.Reward.Models.IOneRewardConfigModel __this = global::Java.Lang.Object.GetObject<global::Com.Galsazo.One.Reward.Models.IOneRewardConfigModel> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return __this.StatusChangeRetryCount;
		}
#pragma warning restore 0169

		IntPtr id_getStatusChangeRetryCount;
		public unsafe int StatusChangeRetryCount {
			get {
				if (id_getStatusChangeRetryCount == IntPtr.Zero)
					id_getStatusChangeRetryCount = JNIEnv.GetMethodID (class_ref, "getStatusChangeRetryCount", "()I");
				// Reads the int through the method ID cached on first use.
				return JNIEnv.CallIntMethod  (((global::Java.Lang.Object) this).Handle, id_getStatusChangeRetryCount);
			}
		}

		/// <summary>
		/// The only callback here that returns a collection, so its value needs list conversion and
		/// not string conversion.
		/// </summary>
		static Delegate cb_getStatuses;
#pragma warning disable 0169
		static Delegate GetGetStatusesHandler ()
		{
			if (cb_getStatuses == null)
				cb_getStatuses = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetStatuses);
			return cb_getStatuses;
		}

		/// <summary>
		/// Entry point when Java calls `getStatuses` on a managed implementation.
		/// </summary>
		static IntPtr n_GetStatuses (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Galsazo.One.Reward.Models.IOneRewardConfigModel __this = global::Java.Lang.Object.GetObject<global::Com.Galsazo.One.Reward.Models.IOneRewardConfigModel> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// ToLocalJniHandle turns the managed IList into a Java list and returns a local
			// reference for the Java caller.
			return JavaList<global::Com.Galsazo.One.Reward.Models.IStatusBracketModel>.ToLocalJniHandle (__this.Statuses);
		}
#pragma warning restore 0169

		IntPtr id_getStatuses;
		/// <summary>
		/// Each read makes a new JNI call and builds a new wrapper, so callers that use the list
		/// repeatedly should hold the returned list.
		/// </summary>
		public unsafe global::System.Collections.Generic.IList<global::Com.Galsazo.One.Reward.Models.IStatusBracketModel> Statuses {
			get {
				if (id_getStatuses == IntPtr.Zero)
					id_getStatuses = JNIEnv.GetMethodID (class_ref, "getStatuses", "()Ljava/util/List;");
				// FromJniHandle wraps the returned `java.util.List` reference as a managed list of
				// status bracket models. TransferLocalRef hands the local reference over to that
				// wrapper.
				return JavaList<global::Com.Galsazo.One.Reward.Models.IStatusBracketModel>.FromJniHandle (JNIEnv.CallObjectMethod  (((global::Java.Lang.Object) this).Handle, id_getStatuses), JniHandleOwnership.TransferLocalRef);
			}
		}

		/// <summary>
		/// Same lazy-delegate pattern, for `getTrApiKey`.
		/// </summary>
		static Delegate cb_getTrApiKey;
#pragma warning disable 0169
		static Delegate GetGetTrApiKeyHandler ()
		{
			if (cb_getTrApiKey == null)
				cb_getTrApiKey = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetTrApiKey);
			return cb_getTrApiKey;
		}

		/// <summary>
		/// Converts the managed string into a new Java string for the caller.
		/// </summary>
		static IntPtr n_GetTrApiKey (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Galsazo.One.Reward.Models.IOneRewardConfigModel __this = global::Java.Lang.Object.GetObject<global::Com.Galsazo.One.Reward.Models.IOneRewardConfigModel> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.NewString (__this.TrApiKey);
		}
#pragma warning restore 0169

		IntPtr id_getTrApiKey;
		public unsafe string TrApiKey {
			get {
				if (id_getTrApiKey == IntPtr.Zero)
					id_getTrApiKey = JNIEnv.GetMethodID (class_ref, "getTrApiKey", "()Ljava/lang/String;");
				// Converts the returned Java string and frees its local reference in the same
				// step.
				return JNIEnv.GetString (JNIEnv.CallObjectMethod  (((global::Java.Lang.Object) this).Handle, id_getTrApiKey), JniHandleOwnership.TransferLocalRef);
			}
		}

		/// <summary>
		/// Same lazy-delegate pattern, for `getTrUrl`.
		/// </summary>
		static Delegate cb_getTrUrl;
#pragma warning disable 0169
		static Delegate GetGetTrUrlHandler ()
		{
			if (cb_getTrUrl == null)
				cb_getTrUrl = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetTrUrl);
			return cb_getTrUrl;
		}

		/// <summary>
		/// Converts the managed string into a new Java string for the caller.
		/// </summary>
		static IntPtr n_GetTrUrl (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Galsazo.One.Reward.Models.IOneRewardConfigModel __this = global::Java.Lang.Object.GetObject<global::Com.Galsazo.One.Reward.Models.IOneRewardConfigModel> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.NewString (__this.TrUrl);
		}
#pragma warning restore 0169

		IntPtr id_getTrUrl;
		public unsafe string TrUrl {
			get {
				if (id_getTrUrl == IntPtr.Zero)
					id_getTrUrl = JNIEnv.GetMethodID (class_ref, "getTrUrl", "()Ljava/lang/String;");
				// Converts the returned Java string and frees its local reference in the same
				// step.
				return JNIEnv.GetString (JNIEnv.CallObjectMethod  (((global::Java.Lang.Object) this).Handle, id_getTrUrl), JniHandleOwnership.TransferLocalRef);
			}
		}

		/// <summary>
		/// Same lazy-delegate pattern, for `getTrVersion`.
		/// </summary>
		static Delegate cb_getTrVersion;
#pragma warning disable 0169
		static Delegate GetGetTrVersionHandler ()
		{
			if (cb_getTrVersion == null)
				cb_getTrVersion = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetTrVersion);
			return cb_getTrVersion;
		}

		/// <summary>
		/// Converts the managed string into a new Java string for the caller.
		/// </summary>
		static IntPtr n_GetTrVersion (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Galsazo.One.Reward.Models.IOneRewardConfigModel __this = global::Java.Lang.Object.GetObject<global::Com.Galsazo.One.Reward.Models.IOneRewardConfigModel> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.NewString (__this.TrVersion);
		}
#pragma warning restore 0169

		IntPtr id_getTrVersion;
		public unsafe string TrVersion {
			get {
				if (id_getTrVersion == IntPtr.Zero)
					id_getTrVersion = JNIEnv.GetMethodID (class_ref, "getTrVersion", "()Ljava/lang/String;");
				// Converts the returned Java string and frees its local reference in the same
				// step.
				return JNIEnv.GetString (JNIEnv.CallObjectMethod  (((global::Java.Lang.Object) this).Handle, id_getTrVersion), JniHandleOwnership.TransferLocalRef);
			}
		}

		/// <summary>
		/// Links the Java interface name to this invoker type. `java_class_ref`, JniPeerMembers and
		/// ThresholdType all read from it, so the string must match the name in the class's
		/// `Register` attribute.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("com/galsazo/one/reward/models/IOneRewardConfigModel", typeof (IOneRewardConfigModelInvoker));
	}

}
