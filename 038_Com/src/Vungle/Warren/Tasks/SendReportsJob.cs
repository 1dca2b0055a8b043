/*
 * Exposes a Java job that is constructed from a Storage object and implements IJob. A static
 * MakeJobInfo asks Java for this job's JobInfo. OnRunJob runs the job with a bundle of parameters
 * and an IJobRunner and returns Java's int result. Class and method IDs are resolved on first use
 * and cached in static fields; OnRunJob switches to a nonvirtual call for managed subclasses, and
 * n_OnRunJob lets Java call into their overrides.
 */
using System;
using Android.Runtime;

namespace Com.Vungle.Warren.Tasks {
	// Metadata.xml XPath class reference: path="/api/package[@name='com.vungle.warren.tasks']/class[@name='SendReportsJob']"
	[global::Android.Runtime.Register("com/vungle/warren/tasks/SendReportsJob", DoNotGenerateAcw=true)]
	public partial class SendReportsJob : global::Java.Lang.Object, global::Com.Vungle.Warren.Tasks.IJob {


		internal static IntPtr java_class_handle;
		internal static IntPtr class_ref {
			get {
				// Resolved once into java_class_handle and reused on every later read.
				return JNIEnv.FindClass ("com/vungle/warren/tasks/SendReportsJob", ref java_class_handle);
			}
		}

		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		protected override global::System.Type ThresholdType {
			get { return typeof (SendReportsJob); }
		}

		/// <summary>
		/// Wraps an existing Java object when a Java reference reaches managed code.
		/// </summary>
		protected SendReportsJob (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		// Metadata.xml XPath constructor reference: path="/api/package[@name='com.vungle.warren.tasks']/class[@name='SendReportsJob']/constructor[@name='SendReportsJob' and count(parameter)=1 and parameter[1][@type='com.vungle.warren.Storage']]"
		[Register (".ctor", "(Lcom/vungle/warren/Storage;)V", "")]
		public unsafe SendReportsJob (global::Com.Vungle.Warren.Storage storage) : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// Returns at once when the Java object was already created and this peer is only being
			// attached to it.
			if (Handle != IntPtr.Zero)
				return;

			const string __id = "(Lcom/vungle/warren/Storage;)V";
			try {
				JValue* __args = stackalloc JValue [1];
				__args [0] = new JValue (storage);
				// A managed subclass is created from its own Java type, bypassing the constructor
				// ID cached for this class.
				if (GetType () != typeof (SendReportsJob)) {
					SetHandle (JNIEnv.StartCreateInstance (GetType (), __id, __args), JniHandleOwnership.TransferLocalRef);
					JNIEnv.FinishCreateInstance (Handle, __id, __args);
					return;
				}

				// Looked up only on the first plain construction.
				if (id_ctor_Lcom_vungle_warren_Storage_ == IntPtr.Zero)
					id_ctor_Lcom_vungle_warren_Storage_ = JNIEnv.GetMethodID (class_ref, "<init>", "(Lcom/vungle/warren/Storage;)V");
				SetHandle (JNIEnv.StartCreateInstance (class_ref, id_ctor_Lcom_vungle_warren_Storage_, __args), JniHandleOwnership.TransferLocalRef);
				JNIEnv.FinishCreateInstance (Handle, class_ref, id_ctor_Lcom_vungle_warren_Storage_, __args);
			} finally {
			}
		}

		static IntPtr id_ctor_Lcom_vungle_warren_Storage_;
		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.tasks']/class[@name='SendReportsJob']/method[@name='makeJobInfo' and count(parameter)=0]"
		[Register ("makeJobInfo", "()Lcom/vungle/warren/tasks/JobInfo;", "")]
		public static unsafe global::Com.Vungle.Warren.Tasks.JobInfo MakeJobInfo ()
		{
			if (id_makeJobInfo == IntPtr.Zero)
				id_makeJobInfo = JNIEnv.GetStaticMethodID (class_ref, "makeJobInfo", "()Lcom/vungle/warren/tasks/JobInfo;");
			try {
				 // No arguments are passed, so there are no local references to clean up; the
				 // returned local reference passes to the JobInfo wrapper.
				 return global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Tasks.JobInfo> (JNIEnv.CallStaticObjectMethod  (class_ref, id_makeJobInfo), JniHandleOwnership.TransferLocalRef);
			} finally {
			}
		}

		static IntPtr id_makeJobInfo;
		#pragma warning disable 0169
		static Delegate cb_onRunJob_Landroid_os_Bundle_Lcom_vungle_warren_tasks_JobRunner_;
		#pragma warning restore 0169
		/// <summary>
		/// Built once and reused; Java binds to it by the name in OnRunJob's Register attribute
		/// when a managed subclass overrides OnRunJob.
		/// </summary>
		static Delegate GetOnRunJob_Landroid_os_Bundle_Lcom_vungle_warren_tasks_JobRunner_Handler ()
		{
			if (cb_onRunJob_Landroid_os_Bundle_Lcom_vungle_warren_tasks_JobRunner_ == null)
				cb_onRunJob_Landroid_os_Bundle_Lcom_vungle_warren_tasks_JobRunner_ = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, IntPtr, int>) n_OnRunJob_Landroid_os_Bundle_Lcom_vungle_warren_tasks_JobRunner_);
			return cb_onRunJob_Landroid_os_Bundle_Lcom_vungle_warren_tasks_JobRunner_;
		}

		/// <summary>
		/// Wraps the Java caller's handles without taking ownership and calls the virtual OnRunJob
		/// so a managed override runs; its int result goes straight back to Java.
		/// </summary>
		static int n_OnRunJob_Landroid_os_Bundle_Lcom_vungle_warren_tasks_JobRunner_ (IntPtr jnienv, IntPtr native__this, IntPtr native__params, IntPtr native_jobRunner)
		{
			global::Com.Vungle.Warren.Tasks.SendReportsJob __this = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Tasks.SendReportsJob> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Android.OS.Bundle  p0 = global::Java.Lang.Object.GetObject<global::Android.OS.Bundle> (native__params, JniHandleOwnership.DoNotTransfer);
			global::Com.Vungle.Warren.Tasks.IJobRunner p1 = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Tasks.IJobRunner> (native_jobRunner, JniHandleOwnership.DoNotTransfer);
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
				// A plain instance dispatches virtually; a managed subclass calls the Java body
				// nonvirtually on ThresholdClass so it does not loop back through n_OnRunJob into
				// its own override.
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

	}
}
