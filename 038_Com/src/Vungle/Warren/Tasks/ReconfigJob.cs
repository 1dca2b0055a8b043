/*
 * Exposes a Java job class to managed code: each member resolves its JNI class, field or method ID
 * on first use, caches it in a static field, and forwards the call through JNIEnv. Construction
 * takes an IReconfigCall callback, MakeJobInfo builds a JobInfo from an app ID, and OnRunJob runs
 * the job against a bundle and an IJobRunner. Java calls back into managed overrides through the
 * cb_ delegates named in the Register attributes. IReconfigCallInvoker wraps Java objects that
 * implement the nested callback interface so that managed code can call them.
 */
using System;
using Android.Runtime;

namespace Com.Vungle.Warren.Tasks {
	// Metadata.xml XPath class reference: path="/api/package[@name='com.vungle.warren.tasks']/class[@name='ReconfigJob']"
	[global::Android.Runtime.Register("com/vungle/warren/tasks/ReconfigJob", DoNotGenerateAcw=true)]
	public partial class ReconfigJob : global::Java.Lang.Object, global::Com.Vungle.Warren.Tasks.IJob {
		// Metadata.xml XPath field reference: path="/api/package[@name='com.vungle.warren.tasks']/class[@name='ReconfigJob']/field[@name='TAG']"
		[Register ("TAG")]
		public static string Tag {
			get {
				// The field ID is fetched once and reused, but the string itself is read from Java
				// on every access; TransferLocalRef lets GetString release the local reference
				// after copying it.
				if (TAG_jfieldId == IntPtr.Zero)
					TAG_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "TAG", "Ljava/lang/String;");
				IntPtr __ret = JNIEnv.GetStaticObjectField (class_ref, TAG_jfieldId);
				return JNIEnv.GetString (__ret, JniHandleOwnership.TransferLocalRef);
			}
		}

		/// <summary>
		/// Zero until the first Tag read fills it in.
		/// </summary>
		static IntPtr TAG_jfieldId;


		internal static IntPtr java_class_handle;
		internal static IntPtr class_ref {
			get {
				// FindClass with a ref argument resolves the class only while java_class_handle is
				// zero and stores it there, so later reads reuse the same handle.
				return JNIEnv.FindClass ("com/vungle/warren/tasks/ReconfigJob", ref java_class_handle);
			}
		}

		/// <summary>
		/// OnRunJob targets this Java class with a nonvirtual call when the instance is a managed
		/// subclass.
		/// </summary>
		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		/// <summary>
		/// OnRunJob compares GetType() with this type to tell a plain instance from a managed
		/// subclass.
		/// </summary>
		protected override global::System.Type ThresholdType {
			get { return typeof (ReconfigJob); }
		}

		/// <summary>
		/// Wraps a Java object that already exists; the transfer value decides whether this peer
		/// takes over the given reference.
		/// </summary>
		protected ReconfigJob (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		// Metadata.xml XPath constructor reference: path="/api/package[@name='com.vungle.warren.tasks']/class[@name='ReconfigJob']/constructor[@name='ReconfigJob' and count(parameter)=1 and parameter[1][@type='com.vungle.warren.tasks.ReconfigJob.ReconfigCall']]"
		[Register (".ctor", "(Lcom/vungle/warren/tasks/ReconfigJob$ReconfigCall;)V", "")]
		public unsafe ReconfigJob (global::Com.Vungle.Warren.Tasks.ReconfigJob.IReconfigCall reconfigCall) : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// A nonzero handle means the Java object already exists and this peer is only being
			// attached to it, so creating a second Java instance must be skipped.
			if (Handle != IntPtr.Zero)
				return;

			const string __id = "(Lcom/vungle/warren/tasks/ReconfigJob$ReconfigCall;)V";
			try {
				JValue* __args = stackalloc JValue [1];
				__args [0] = new JValue (reconfigCall);
				// A managed subclass must be created from its own Java type, so the constructor ID
				// cached below, which belongs to this class, is bypassed.
				if (GetType () != typeof (ReconfigJob)) {
					SetHandle (JNIEnv.StartCreateInstance (GetType (), __id, __args), JniHandleOwnership.TransferLocalRef);
					JNIEnv.FinishCreateInstance (Handle, __id, __args);
					return;
				}

				// Shared across instances; only the first plain construction looks it up.
				if (id_ctor_Lcom_vungle_warren_tasks_ReconfigJob_ReconfigCall_ == IntPtr.Zero)
					id_ctor_Lcom_vungle_warren_tasks_ReconfigJob_ReconfigCall_ = JNIEnv.GetMethodID (class_ref, "<init>", "(Lcom/vungle/warren/tasks/ReconfigJob$ReconfigCall;)V");
				SetHandle (JNIEnv.StartCreateInstance (class_ref, id_ctor_Lcom_vungle_warren_tasks_ReconfigJob_ReconfigCall_, __args), JniHandleOwnership.TransferLocalRef);
				JNIEnv.FinishCreateInstance (Handle, class_ref, id_ctor_Lcom_vungle_warren_tasks_ReconfigJob_ReconfigCall_, __args);
			} finally {
			}
		}

		static IntPtr id_ctor_Lcom_vungle_warren_tasks_ReconfigJob_ReconfigCall_;
		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.tasks']/class[@name='ReconfigJob']/method[@name='makeJobInfo' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		[Register ("makeJobInfo", "(Ljava/lang/String;)Lcom/vungle/warren/tasks/JobInfo;", "")]
		public static unsafe global::Com.Vungle.Warren.Tasks.JobInfo MakeJobInfo (string appID)
		{
			if (id_makeJobInfo_Ljava_lang_String_ == IntPtr.Zero)
				id_makeJobInfo_Ljava_lang_String_ = JNIEnv.GetStaticMethodID (class_ref, "makeJobInfo", "(Ljava/lang/String;)Lcom/vungle/warren/tasks/JobInfo;");
			// The Java string is a local reference owned here, so the finally block deletes it
			// whether the static call returns or throws.
			IntPtr native_appID = JNIEnv.NewString (appID);
			try {
				JValue* __args = stackalloc JValue [1];
				__args [0] = new JValue (native_appID);
				// TransferLocalRef hands the returned local reference to the JobInfo wrapper,
				// which takes it over.
				global::Com.Vungle.Warren.Tasks.JobInfo __ret = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Tasks.JobInfo> (JNIEnv.CallStaticObjectMethod  (class_ref, id_makeJobInfo_Ljava_lang_String_, __args), JniHandleOwnership.TransferLocalRef);
				return __ret;
			} finally {
				JNIEnv.DeleteLocalRef (native_appID);
			}
		}

		static IntPtr id_makeJobInfo_Ljava_lang_String_;
		#pragma warning disable 0169
		static Delegate cb_onRunJob_Landroid_os_Bundle_Lcom_vungle_warren_tasks_JobRunner_;
		#pragma warning restore 0169
		/// <summary>
		/// Java binds to this method, by the name given in OnRunJob's Register attribute, when a
		/// managed subclass overrides OnRunJob; the delegate is built once and reused.
		/// </summary>
		static Delegate GetOnRunJob_Landroid_os_Bundle_Lcom_vungle_warren_tasks_JobRunner_Handler ()
		{
			if (cb_onRunJob_Landroid_os_Bundle_Lcom_vungle_warren_tasks_JobRunner_ == null)
				cb_onRunJob_Landroid_os_Bundle_Lcom_vungle_warren_tasks_JobRunner_ = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, IntPtr, int>) n_OnRunJob_Landroid_os_Bundle_Lcom_vungle_warren_tasks_JobRunner_);
			return cb_onRunJob_Landroid_os_Bundle_Lcom_vungle_warren_tasks_JobRunner_;
		}

		static int n_OnRunJob_Landroid_os_Bundle_Lcom_vungle_warren_tasks_JobRunner_ (IntPtr jnienv, IntPtr native__this, IntPtr native__params, IntPtr native_jobRunner)
		{
			// The three handles belong to the Java caller, so DoNotTransfer wraps them without
			// taking ownership.
			global::Com.Vungle.Warren.Tasks.ReconfigJob __this = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Tasks.ReconfigJob> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Android.OS.Bundle  p0 = global::Java.Lang.Object.GetObject<global::Android.OS.Bundle> (native__params, JniHandleOwnership.DoNotTransfer);
			global::Com.Vungle.Warren.Tasks.IJobRunner p1 = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Tasks.IJobRunner> (native_jobRunner, JniHandleOwnership.DoNotTransfer);
			// Calls the virtual method, so a managed subclass's override runs rather than the Java
			// body.
			int __ret = __this.OnRunJob (p0, p1);
			return __ret;
		}

#pragma warning disable 0169
		[Register ("onRunJob", "(Landroid/os/Bundle;Lcom/vungle/warren/tasks/JobRunner;)I", "GetOnRunJob_Landroid_os_Bundle_Lcom_vungle_warren_tasks_JobRunner_Handler")]
		public virtual unsafe int OnRunJob (global::Android.OS.Bundle  @params, global::Com.Vungle.Warren.Tasks.IJobRunner jobRunner)
		{
			const string __id = "onRunJob.(Landroid/os/Bundle;Lcom/vungle/warren/tasks/JobRunner;)I";
			if (id_onRunJob_Landroid_os_Bundle_Lcom_vungle_warren_tasks_JobRunner_ == IntPtr.Zero)
				id_onRunJob_Landroid_os_Bundle_Lcom_vungle_warren_tasks_JobRunner_ = JNIEnv.GetMethodID (class_ref, "onRunJob", "(Landroid/os/Bundle;Lcom/vungle/warren/tasks/JobRunner;)I");
			try {
				JValue* __args = stackalloc JValue [2];
				__args [0] = new JValue (@params);
				__args [1] = new JValue (jobRunner);
				int __ret;
				// A plain instance dispatches virtually in Java; for a managed subclass a virtual
				// call would reach its managed override again through n_OnRunJob and recurse, so
				// the Java body is called nonvirtually on ThresholdClass, looking up that method
				// ID on every call.
				if (GetType () == ThresholdType)
					__ret = JNIEnv.CallIntMethod (Handle, id_onRunJob_Landroid_os_Bundle_Lcom_vungle_warren_tasks_JobRunner_, __args);
				else
					__ret = JNIEnv.CallNonvirtualIntMethod (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "onRunJob", "(Landroid/os/Bundle;Lcom/vungle/warren/tasks/JobRunner;)I"), __args);
				return __ret;
			} finally {
			}
		}
#pragma warning restore 0169

		static IntPtr id_onRunJob_Landroid_os_Bundle_Lcom_vungle_warren_tasks_JobRunner_;

		// Metadata.xml XPath interface reference: path="/api/package[@name='com.vungle.warren.tasks']/class[@name='ReconfigJob']/interface[@name='ReconfigJob.ReconfigCall']"
		[Register ("com/vungle/warren/tasks/ReconfigJob$ReconfigCall", "", "Com.Vungle.Warren.Tasks.ReconfigJob/IReconfigCallInvoker")]
		public partial interface IReconfigCall : IJavaObject {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.tasks']/class[@name='ReconfigJob']/interface[@name='ReconfigJob.ReconfigCall']/method[@name='reConfigVungle' and count(parameter)=0]"
			[Register ("reConfigVungle", "()V", "GetReConfigVungleHandler:Com.Vungle.Warren.Tasks.ReconfigJob/IReconfigCallInvoker, IronSourceVungleAdapter_v4.1.4-Android")]
			void ReConfigVungle ();
		}

		/// <summary>
		/// Wraps a Java object that implements the callback interface so managed code can call
		/// ReConfigVungle on it; each instance holds a global reference to the wrapped object's own
		/// Java class.
		/// </summary>
		[global::Android.Runtime.Register ("com/vungle/warren/tasks/ReconfigJob$ReconfigCall", DoNotGenerateAcw=true)]
		internal class IReconfigCallInvoker : global::Java.Lang.Object, IReconfigCall {
			/// <summary>
			/// Per instance and separate from ReconfigJob's static class_ref; it holds the concrete
			/// class of the wrapped object and is released in Dispose.
			/// </summary>
			IntPtr class_ref;

			/// <summary>
			/// The interface class, resolved when the type initializes and used by Validate.
			/// </summary>
			static IntPtr java_class_ref = JNIEnv.FindClass ("com/vungle/warren/tasks/ReconfigJob$ReconfigCall");

			protected override IntPtr ThresholdClass {
				get { return class_ref; }
			}

			protected override global::System.Type ThresholdType {
				get { return typeof (IReconfigCallInvoker); }
			}

			public static IReconfigCall GetObject (IntPtr handle, JniHandleOwnership transfer)
			{
				return global::Java.Lang.Object.GetObject<IReconfigCall> (handle, transfer);
			}

			static IntPtr Validate (IntPtr handle)
			{
				// Runs before the base constructor stores the handle, so a Java object that does
				// not implement the interface is rejected with an InvalidCastException naming its
				// real class.
				if (!JNIEnv.IsInstanceOf (handle, java_class_ref))
					throw new InvalidCastException (string.Format ("Unable to convert instance of type '{0}' to type '{1}'.",
							JNIEnv.GetClassNameFromInstance (handle), "com.vungle.warren.tasks.ReconfigJob.ReconfigCall"));
				return handle;
			}

			protected override void Dispose (bool disposing)
			{
				// Zeroing the field after deletion keeps a second Dispose from deleting the same
				// global reference twice.
				if (this.class_ref != IntPtr.Zero)
					JNIEnv.DeleteGlobalRef (this.class_ref);
				this.class_ref = IntPtr.Zero;
				base.Dispose (disposing);
			}

			public IReconfigCallInvoker (IntPtr handle, JniHandleOwnership transfer) : base (Validate (handle), transfer)
			{
				// A local class reference stops being valid once the current native frame returns,
				// so it is promoted to a global reference and the local one is deleted at once.
				IntPtr local_ref = JNIEnv.GetObjectClass (Handle);
				this.class_ref = JNIEnv.NewGlobalRef (local_ref);
				JNIEnv.DeleteLocalRef (local_ref);
			}

			static Delegate cb_reConfigVungle;
			#pragma warning disable 0169
			static Delegate GetReConfigVungleHandler ()
			{
				if (cb_reConfigVungle == null)
					cb_reConfigVungle = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_ReConfigVungle);
				return cb_reConfigVungle;
			}

			/// <summary>
			/// Entry point when Java calls reConfigVungle on a managed implementation of the
			/// interface; it finds the managed object for the handle without taking ownership and
			/// calls its method.
			/// </summary>
			static void n_ReConfigVungle (IntPtr jnienv, IntPtr native__this)
			{
				global::Com.Vungle.Warren.Tasks.ReconfigJob.IReconfigCall __this = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Tasks.ReconfigJob.IReconfigCall> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
				__this.ReConfigVungle ();
			}
			#pragma warning restore 0169

			/// <summary>
			/// Cached per invoker, since each one looks the method up on its own wrapped object's
			/// class.
			/// </summary>
			IntPtr id_reConfigVungle;
			public void ReConfigVungle ()
			{
				if (id_reConfigVungle == IntPtr.Zero)
					id_reConfigVungle = JNIEnv.GetMethodID (class_ref, "reConfigVungle", "()V");
				JNIEnv.CallVoidMethod  (Handle, id_reConfigVungle);
			}

		}
	}
}
