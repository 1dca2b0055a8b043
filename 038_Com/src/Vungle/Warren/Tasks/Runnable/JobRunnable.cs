/*
 * Exposes a Java runnable that extends PriorityRunnable and is built from a JobInfo, a job creator
 * and a job runner. Priority and Run forward to Java through method IDs cached in static fields.
 * When the instance is a managed subclass they call nonvirtually, so the Java base body runs. The
 * cb_ delegates named in the Register attributes let Java call into managed overrides of both
 * members.
 */
using System;
using Android.Runtime;

namespace Com.Vungle.Warren.Tasks.Runnable {
	// Metadata.xml XPath class reference: path="/api/package[@name='com.vungle.warren.tasks.runnable']/class[@name='JobRunnable']"
	[global::Android.Runtime.Register("com/vungle/warren/tasks/runnable/JobRunnable", DoNotGenerateAcw=true)]
	public partial class JobRunnable : global::Com.Vungle.Warren.Tasks.Runnable.PriorityRunnable {


		internal static IntPtr java_class_handle;
		internal static IntPtr class_ref {
			get {
				// Resolved once into java_class_handle and reused on every later read.
				return JNIEnv.FindClass ("com/vungle/warren/tasks/runnable/JobRunnable", ref java_class_handle);
			}
		}

		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		protected override global::System.Type ThresholdType {
			get { return typeof (JobRunnable); }
		}

		/// <summary>
		/// Wraps an existing Java object when a Java reference reaches managed code.
		/// </summary>
		protected JobRunnable (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		// Metadata.xml XPath constructor reference: path="/api/package[@name='com.vungle.warren.tasks.runnable']/class[@name='JobRunnable']/constructor[@name='JobRunnable' and count(parameter)=3 and parameter[1][@type='com.vungle.warren.tasks.JobInfo'] and parameter[2][@type='com.vungle.warren.tasks.JobCreator'] and parameter[3][@type='com.vungle.warren.tasks.JobRunner']]"
		[Register (".ctor", "(Lcom/vungle/warren/tasks/JobInfo;Lcom/vungle/warren/tasks/JobCreator;Lcom/vungle/warren/tasks/JobRunner;)V", "")]
		public unsafe JobRunnable (global::Com.Vungle.Warren.Tasks.JobInfo jobInfo, global::Com.Vungle.Warren.Tasks.IJobCreator jobCreator, global::Com.Vungle.Warren.Tasks.IJobRunner jobRunner) : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// Returns at once when the Java object was already created and this peer is only being
			// attached to it.
			if (Handle != IntPtr.Zero)
				return;

			const string __id = "(Lcom/vungle/warren/tasks/JobInfo;Lcom/vungle/warren/tasks/JobCreator;Lcom/vungle/warren/tasks/JobRunner;)V";
			try {
				JValue* __args = stackalloc JValue [3];
				__args [0] = new JValue (jobInfo);
				__args [1] = new JValue (jobCreator);
				__args [2] = new JValue (jobRunner);
				// A managed subclass is created from its own Java type using the signature string
				// alone, bypassing the constructor ID cached for this class.
				if (GetType () != typeof (JobRunnable)) {
					SetHandle (JNIEnv.StartCreateInstance (GetType (), __id, __args), JniHandleOwnership.TransferLocalRef);
					JNIEnv.FinishCreateInstance (Handle, __id, __args);
					return;
				}

				// Resolved on the first plain construction and shared afterwards.
				if (id_ctor_Lcom_vungle_warren_tasks_JobInfo_Lcom_vungle_warren_tasks_JobCreator_Lcom_vungle_warren_tasks_JobRunner_ == IntPtr.Zero)
					id_ctor_Lcom_vungle_warren_tasks_JobInfo_Lcom_vungle_warren_tasks_JobCreator_Lcom_vungle_warren_tasks_JobRunner_ = JNIEnv.GetMethodID (class_ref, "<init>", "(Lcom/vungle/warren/tasks/JobInfo;Lcom/vungle/warren/tasks/JobCreator;Lcom/vungle/warren/tasks/JobRunner;)V");
				SetHandle (JNIEnv.StartCreateInstance (class_ref, id_ctor_Lcom_vungle_warren_tasks_JobInfo_Lcom_vungle_warren_tasks_JobCreator_Lcom_vungle_warren_tasks_JobRunner_, __args), JniHandleOwnership.TransferLocalRef);
				JNIEnv.FinishCreateInstance (Handle, class_ref, id_ctor_Lcom_vungle_warren_tasks_JobInfo_Lcom_vungle_warren_tasks_JobCreator_Lcom_vungle_warren_tasks_JobRunner_, __args);
			} finally {
			}
		}

		static IntPtr id_ctor_Lcom_vungle_warren_tasks_JobInfo_Lcom_vungle_warren_tasks_JobCreator_Lcom_vungle_warren_tasks_JobRunner_;
		#pragma warning disable 0169
		static Delegate cb_getPriority;
		#pragma warning restore 0169
		/// <summary>
		/// Java binds to this handler, by the name in the Priority getter's Register attribute,
		/// when a managed subclass overrides Priority.
		/// </summary>
		static Delegate GetGetPriorityHandler ()
		{
			if (cb_getPriority == null)
				cb_getPriority = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetPriority);
			return cb_getPriority;
		}

		static IntPtr n_GetPriority (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Vungle.Warren.Tasks.Runnable.JobRunnable __this = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Tasks.Runnable.JobRunnable> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// The managed Integer becomes a new local JNI reference, which Java receives as the
			// method's return value.
			return JNIEnv.ToLocalJniHandle (__this.Priority);
		}

#pragma warning disable 0169
		public override global::Java.Lang.Integer Priority {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.tasks.runnable']/class[@name='JobRunnable']/method[@name='getPriority' and count(parameter)=0]"
			[Register ("getPriority", "()Ljava/lang/Integer;", "GetGetPriorityHandler")]
			get {
				if (id_getPriority == IntPtr.Zero)
					id_getPriority = JNIEnv.GetMethodID (class_ref, "getPriority", "()Ljava/lang/Integer;");
				// A plain instance calls getPriority virtually; a subclass calls the Java body
				// nonvirtually to avoid re-entering its own override through n_GetPriority,
				// looking up that ID each time, and either way the Integer wrapper takes the
				// returned local reference.
				if (GetType () == ThresholdType)
					return global::Java.Lang.Object.GetObject<global::Java.Lang.Integer> (JNIEnv.CallObjectMethod  (Handle, id_getPriority), JniHandleOwnership.TransferLocalRef);
				else
					return global::Java.Lang.Object.GetObject<global::Java.Lang.Integer> (JNIEnv.CallNonvirtualObjectMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getPriority", "()Ljava/lang/Integer;")), JniHandleOwnership.TransferLocalRef);
			}
		}
#pragma warning restore 0169

		static IntPtr id_getPriority;
		#pragma warning disable 0169
		static Delegate cb_run;
		#pragma warning restore 0169
		static Delegate GetRunHandler ()
		{
			if (cb_run == null)
				cb_run = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_Run);
			return cb_run;
		}

		/// <summary>
		/// Called from Java when run is invoked on a managed subclass; it wraps the handle without
		/// ownership and dispatches to the managed Run override.
		/// </summary>
		static void n_Run (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Vungle.Warren.Tasks.Runnable.JobRunnable __this = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Tasks.Runnable.JobRunnable> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.Run ();
		}

#pragma warning disable 0169
		[Register ("run", "()V", "GetRunHandler")]
		public override void Run ()
		{
			if (id_run == IntPtr.Zero)
				id_run = JNIEnv.GetMethodID (class_ref, "run", "()V");
			// A managed subclass calling base.Run must reach the Java body nonvirtually, since a
			// virtual call would come back through n_Run into the override.
			if (GetType () == ThresholdType)
				JNIEnv.CallVoidMethod  (Handle, id_run);
			else
				JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "run", "()V"));
		}
#pragma warning restore 0169

		static IntPtr id_run;
	}
}
