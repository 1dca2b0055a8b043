/*
 * Wraps a Java class so C# code can construct it and read two of its static Double fields through
 * JNI. Every member finds the Java class through class_ref, which keeps the class handle in
 * java_class_handle. Each member looks up its field or constructor ID the first time it is needed
 * and stores it in a static IntPtr. Each public constructor packs its arguments into a
 * stack-allocated JValue array and creates the Java object in two steps, start then finish. A
 * managed subclass takes a separate path that builds the instance from its own runtime type.
 */
using System;
using Android.Runtime;
using Com.Moat.Analytics.Mobile.Vng;
using Java.Lang;
using JavaObject = Java.Lang.Object;

namespace Com.Moat.Analytics.Mobile.Vng
{
	[global::Android.Runtime.Register("com/moat/analytics/mobile/vng/MoatAdEvent", DoNotGenerateAcw = true)]
	public class MoatAdEvent : global::Java.Lang.Object
	{
		/// <summary>
		/// Holds the JNI field ID for VOLUME_MUTED. Zero means it has not been looked up yet, and
		/// the getter fills it on the first read.
		/// </summary>
		static IntPtr VOLUME_MUTED_jfieldId;

		[global::Android.Runtime.Register("VOLUME_MUTED")]
		public static global::Java.Lang.Double VolumeMuted {
			get {
				if (VOLUME_MUTED_jfieldId == IntPtr.Zero)
					VOLUME_MUTED_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "VOLUME_MUTED", "Ljava/lang/Double;");
				// Only the field ID is cached, so each access reads the static field from Java
				// again.
				IntPtr __ret = JNIEnv.GetStaticObjectField (class_ref, VOLUME_MUTED_jfieldId);
				// TransferLocalRef hands the local reference returned by GetStaticObjectField to
				// the returned wrapper, which then owns it.
				return global::Java.Lang.Object.GetObject<global::Java.Lang.Double> (__ret, JniHandleOwnership.TransferLocalRef);
			}
		}

		/// <summary>
		/// Holds the field ID for VOLUME_UNMUTED. It is kept apart from the VOLUME_MUTED ID so that
		/// each field is looked up independently.
		/// </summary>
		static IntPtr VOLUME_UNMUTED_jfieldId;

		[global::Android.Runtime.Register("VOLUME_UNMUTED")]
		public static global::Java.Lang.Double VolumeUnmuted {
			get {
				if (VOLUME_UNMUTED_jfieldId == IntPtr.Zero)
					VOLUME_UNMUTED_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "VOLUME_UNMUTED", "Ljava/lang/Double;");
				IntPtr __ret = JNIEnv.GetStaticObjectField (class_ref, VOLUME_UNMUTED_jfieldId);
				return global::Java.Lang.Object.GetObject<global::Java.Lang.Double> (__ret, JniHandleOwnership.TransferLocalRef);
			}
		}

		// Metadata.xml XPath class reference: path="/api/package[@name='com.moat.analytics.mobile.vng']/class[@name='MoatAdEvent']"
		internal static IntPtr class_ref {
			get {
				// Passing java_class_handle by ref lets FindClass look up the class on the first
				// call and reuse the stored handle afterwards.
				return JNIEnv.FindClass ("com/moat/analytics/mobile/vng/MoatAdEvent", ref java_class_handle);
			}
		}

		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		protected override global::System.Type ThresholdType {
			get { return typeof (MoatAdEvent); }
		}

		internal static IntPtr java_class_handle;

		/// <summary>
		/// The runtime uses this constructor to wrap a Java reference that already exists; transfer
		/// says whether the wrapper takes ownership of that reference.
		/// </summary>
		protected MoatAdEvent (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

		/// <summary>
		/// Holds the method ID for the one-argument Java constructor. It is filled on the first
		/// construction that runs as this exact type.
		/// </summary>
		static IntPtr id_ctor_Lcom_moat_analytics_mobile_vng_MoatAdEventType_;
		// Metadata.xml XPath constructor reference: path="/api/package[@name='com.moat.analytics.mobile.vng']/class[@name='MoatAdEvent']/constructor[@name='MoatAdEvent' and count(parameter)=1 and parameter[1][@type='com.moat.analytics.mobile.vng.MoatAdEventType']]"
		[global::Android.Runtime.Register (".ctor", "(Lcom/moat/analytics/mobile/vng/MoatAdEventType;)V", "")]
		public unsafe MoatAdEvent (global::Com.Moat.Analytics.Mobile.Vng.MoatAdEventType p0) : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// The base constructor starts with no handle, so a non-zero handle means a Java object
			// is already attached and the method returns without creating another.
			if (Handle != IntPtr.Zero)
				return;

			// The array lives only for this call, which is enough because JNI reads the arguments
			// before the call returns.
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (p0);
			// For a managed subclass, GetType() is the subclass. The object is then created from
			// the subclass's own Java class by signature, not from this class's cached constructor
			// ID, so the Java side is an instance of the subclass.
			if (GetType () != typeof (MoatAdEvent)) {
				SetHandle (
						JNIEnv.StartCreateInstance (GetType (), "(Lcom/moat/analytics/mobile/vng/MoatAdEventType;)V", __args),
						JniHandleOwnership.TransferLocalRef);
				// The Java constructor runs only after SetHandle has bound the new handle to this
				// wrapper.
				JNIEnv.FinishCreateInstance (((global::Java.Lang.Object) this).Handle, "(Lcom/moat/analytics/mobile/vng/MoatAdEventType;)V", __args);
				return;
			}

			// Reached only when the exact type is MoatAdEvent, so the constructor ID can be looked
			// up once and shared by every later construction.
			if (id_ctor_Lcom_moat_analytics_mobile_vng_MoatAdEventType_ == IntPtr.Zero)
				id_ctor_Lcom_moat_analytics_mobile_vng_MoatAdEventType_ = JNIEnv.GetMethodID (class_ref, "<init>", "(Lcom/moat/analytics/mobile/vng/MoatAdEventType;)V");
			SetHandle (
					JNIEnv.StartCreateInstance (class_ref, id_ctor_Lcom_moat_analytics_mobile_vng_MoatAdEventType_, __args),
					JniHandleOwnership.TransferLocalRef);
			JNIEnv.FinishCreateInstance (((global::Java.Lang.Object) this).Handle, class_ref, id_ctor_Lcom_moat_analytics_mobile_vng_MoatAdEventType_, __args);
		}

		/// <summary>
		/// Holds the cached ID for the constructor that also takes an Integer. It is filled lazily,
		/// like the one-argument ID.
		/// </summary>
		static IntPtr id_ctor_Lcom_moat_analytics_mobile_vng_MoatAdEventType_Ljava_lang_Integer_;
		// Metadata.xml XPath constructor reference: path="/api/package[@name='com.moat.analytics.mobile.vng']/class[@name='MoatAdEvent']/constructor[@name='MoatAdEvent' and count(parameter)=2 and parameter[1][@type='com.moat.analytics.mobile.vng.MoatAdEventType'] and parameter[2][@type='java.lang.Integer']]"
		[global::Android.Runtime.Register (".ctor", "(Lcom/moat/analytics/mobile/vng/MoatAdEventType;Ljava/lang/Integer;)V", "")]
		public unsafe MoatAdEvent (global::Com.Moat.Analytics.Mobile.Vng.MoatAdEventType p0, global::Java.Lang.Integer p1) : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			if (Handle != IntPtr.Zero)
				return;

			JValue* __args = stackalloc JValue [2];
			__args [0] = new JValue (p0);
			// p1 travels as a Java Integer object, not a primitive int, which matches the
			// Ljava/lang/Integer; part of the signature.
			__args [1] = new JValue (p1);
			if (GetType () != typeof (MoatAdEvent)) {
				SetHandle (
						JNIEnv.StartCreateInstance (GetType (), "(Lcom/moat/analytics/mobile/vng/MoatAdEventType;Ljava/lang/Integer;)V", __args),
						JniHandleOwnership.TransferLocalRef);
				JNIEnv.FinishCreateInstance (((global::Java.Lang.Object) this).Handle, "(Lcom/moat/analytics/mobile/vng/MoatAdEventType;Ljava/lang/Integer;)V", __args);
				return;
			}

			if (id_ctor_Lcom_moat_analytics_mobile_vng_MoatAdEventType_Ljava_lang_Integer_ == IntPtr.Zero)
				id_ctor_Lcom_moat_analytics_mobile_vng_MoatAdEventType_Ljava_lang_Integer_ = JNIEnv.GetMethodID (class_ref, "<init>", "(Lcom/moat/analytics/mobile/vng/MoatAdEventType;Ljava/lang/Integer;)V");
			SetHandle (
					JNIEnv.StartCreateInstance (class_ref, id_ctor_Lcom_moat_analytics_mobile_vng_MoatAdEventType_Ljava_lang_Integer_, __args),
					JniHandleOwnership.TransferLocalRef);
			JNIEnv.FinishCreateInstance (((global::Java.Lang.Object) this).Handle, class_ref, id_ctor_Lcom_moat_analytics_mobile_vng_MoatAdEventType_Ljava_lang_Integer_, __args);
		}

		/// <summary>
		/// Holds the cached ID for the three-argument constructor that also takes a Double.
		/// </summary>
		static IntPtr id_ctor_Lcom_moat_analytics_mobile_vng_MoatAdEventType_Ljava_lang_Integer_Ljava_lang_Double_;
		// Metadata.xml XPath constructor reference: path="/api/package[@name='com.moat.analytics.mobile.vng']/class[@name='MoatAdEvent']/constructor[@name='MoatAdEvent' and count(parameter)=3 and parameter[1][@type='com.moat.analytics.mobile.vng.MoatAdEventType'] and parameter[2][@type='java.lang.Integer'] and parameter[3][@type='java.lang.Double']]"
		[global::Android.Runtime.Register (".ctor", "(Lcom/moat/analytics/mobile/vng/MoatAdEventType;Ljava/lang/Integer;Ljava/lang/Double;)V", "")]
		public unsafe MoatAdEvent (global::Com.Moat.Analytics.Mobile.Vng.MoatAdEventType p0, global::Java.Lang.Integer p1, global::Java.Lang.Double p2) : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			if (Handle != IntPtr.Zero)
				return;

			JValue* __args = stackalloc JValue [3];
			__args [0] = new JValue (p0);
			__args [1] = new JValue (p1);
			// The argument order must match the signature string exactly: type, then Integer, then
			// Double. JNI matches arguments by position.
			__args [2] = new JValue (p2);
			if (GetType () != typeof (MoatAdEvent)) {
				SetHandle (
						JNIEnv.StartCreateInstance (GetType (), "(Lcom/moat/analytics/mobile/vng/MoatAdEventType;Ljava/lang/Integer;Ljava/lang/Double;)V", __args),
						JniHandleOwnership.TransferLocalRef);
				JNIEnv.FinishCreateInstance (((global::Java.Lang.Object) this).Handle, "(Lcom/moat/analytics/mobile/vng/MoatAdEventType;Ljava/lang/Integer;Ljava/lang/Double;)V", __args);
				return;
			}

			if (id_ctor_Lcom_moat_analytics_mobile_vng_MoatAdEventType_Ljava_lang_Integer_Ljava_lang_Double_ == IntPtr.Zero)
				id_ctor_Lcom_moat_analytics_mobile_vng_MoatAdEventType_Ljava_lang_Integer_Ljava_lang_Double_ = JNIEnv.GetMethodID (class_ref, "<init>", "(Lcom/moat/analytics/mobile/vng/MoatAdEventType;Ljava/lang/Integer;Ljava/lang/Double;)V");
			SetHandle (
					JNIEnv.StartCreateInstance (class_ref, id_ctor_Lcom_moat_analytics_mobile_vng_MoatAdEventType_Ljava_lang_Integer_Ljava_lang_Double_, __args),
					JniHandleOwnership.TransferLocalRef);
			// Like the shorter constructors, this finishes construction on the handle that was
			// bound just before it.
			JNIEnv.FinishCreateInstance (((global::Java.Lang.Object) this).Handle, class_ref, id_ctor_Lcom_moat_analytics_mobile_vng_MoatAdEventType_Ljava_lang_Integer_Ljava_lang_Double_, __args);
		}

	}
}
