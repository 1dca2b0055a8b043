/*
 * Wraps a Java job class so that managed code can get its job description and run it, with calls
 * crossing the JNI boundary in both directions. The Java class handle and each method ID are
 * looked up once and cached in static fields, then the arguments are packed into JValue arrays for
 * the call. Java reaches managed code through the handler named in OnRunJob's Register attribute.
 * That handler unwraps the raw handles and calls the virtual OnRunJob, so a managed subclass
 * override is honoured.
 */
using System;
using Android.OS;
using Android.Runtime;
using Com.Vungle.Warren.Tasks;
using Java.Lang;
using Object = Java.Lang.Object;

namespace Com.Vungle.Warren.Tasks
{
    [Register("com/vungle/warren/tasks/CleanupJob", DoNotGenerateAcw = true)]
    public class CleanupJob : Object, IJob
    {
        /// <summary>
        /// Cached handle to the Java class, filled on the first read of class_ref and reused after
        /// that.
        /// </summary>
        internal new static IntPtr java_class_handle;

        internal static IntPtr class_ref {
            get {
                return JNIEnv.FindClass("com/vungle/warren/tasks/CleanupJob", ref java_class_handle);
            }
        }

        protected override IntPtr ThresholdClass {
            get { return class_ref; }
        }

        protected override Type ThresholdType {
            get { return typeof (CleanupJob); }
        }

        static IntPtr id_makeJobInfo;

        /// <summary>
        /// Wraps an existing Java reference; transfer says whether this wrapper takes over
        /// releasing it.
        /// </summary>
        protected CleanupJob(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }
        
        [Register ("makeJobInfo", "()Lcom/vungle/warren/tasks/JobInfo;", "")]
        public static unsafe JobInfo MakeJobInfo()
        {
            // The method ID is looked up once and kept, since the class and signature do not
            // change between calls.
            if (id_makeJobInfo == IntPtr.Zero)
                id_makeJobInfo = JNIEnv.GetStaticMethodID (class_ref, "makeJobInfo", "()Lcom/vungle/warren/tasks/JobInfo;");
            
            // TransferLocalRef makes the returned wrapper own the local reference produced by the
            // static call and release it.
            return GetObject<JobInfo>(JNIEnv.CallStaticObjectMethod(class_ref, id_makeJobInfo), JniHandleOwnership.TransferLocalRef);
        }
        static Delegate cb_onRunJob_Landroid_os_Bundle_Lcom_vungle_warren_tasks_JobRunner_;
#pragma warning disable 0169
        /// <summary>
        /// Java finds this handler by the name given in OnRunJob's Register attribute, and the
        /// delegate is built only once and then reused.
        /// </summary>
        static Delegate GetOnRunJob_Landroid_os_Bundle_Lcom_vungle_warren_tasks_JobRunner_Handler() {
            if (cb_onRunJob_Landroid_os_Bundle_Lcom_vungle_warren_tasks_JobRunner_ == null)
                cb_onRunJob_Landroid_os_Bundle_Lcom_vungle_warren_tasks_JobRunner_ = JNINativeWrapper.CreateDelegate((Func<IntPtr, IntPtr, IntPtr, IntPtr, int>) n_OnRunJob_Landroid_os_Bundle_Lcom_vungle_warren_tasks_JobRunner_);
            return cb_onRunJob_Landroid_os_Bundle_Lcom_vungle_warren_tasks_JobRunner_;
        }
        static int n_OnRunJob_Landroid_os_Bundle_Lcom_vungle_warren_tasks_JobRunner_ (IntPtr jnienv, IntPtr native__this, IntPtr native_bundle, IntPtr native_jobRunner)
        {
            // DoNotTransfer is used because these references stay owned by the Java caller for the
            // whole callback.
            var __this = GetObject<CleanupJob> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            var bundle = GetObject<Bundle> (native_bundle, JniHandleOwnership.DoNotTransfer);
            var jobRunner = GetObject<IJobRunner> (native_jobRunner, JniHandleOwnership.DoNotTransfer);
            int __ret = __this.OnRunJob (bundle, jobRunner);
            return __ret;
        }
#pragma warning restore 0169

        static IntPtr id_onRunJob_Landroid_os_Bundle_Lcom_vungle_warren_tasks_JobRunner_;
        [Register ("onRunJob", "(Landroid/os/Bundle;Lcom/vungle/warren/tasks/JobRunner;)I", "GetOnRunJob_Landroid_os_Bundle_Lcom_vungle_warren_tasks_JobRunner_Handler")]
        public virtual unsafe int OnRunJob (Bundle bundle, IJobRunner jobRunner)
        {
            if (id_onRunJob_Landroid_os_Bundle_Lcom_vungle_warren_tasks_JobRunner_ == IntPtr.Zero)
                id_onRunJob_Landroid_os_Bundle_Lcom_vungle_warren_tasks_JobRunner_ = JNIEnv.GetMethodID (class_ref, "onRunJob", "(Landroid/os/Bundle;Lcom/vungle/warren/tasks/JobRunner;)I");
            JValue* __args = stackalloc JValue [2];
            __args [0] = new JValue (bundle);
            __args [1] = new JValue (jobRunner);
            int __ret;
            // For an object of exactly this type, a plain virtual Java call is made. A managed
            // subclass instead calls the Java method non-virtually, because virtual dispatch would
            // route back into its managed override and recurse.
            if (GetType () == ThresholdType)
                __ret = JNIEnv.CallIntMethod  (Handle, id_onRunJob_Landroid_os_Bundle_Lcom_vungle_warren_tasks_JobRunner_, __args);
            else
                __ret = JNIEnv.CallNonvirtualIntMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "onRunJob", "(Landroid/os/Bundle;Lcom/vungle/warren/tasks/JobRunner;)I"), __args);
            return __ret;
        }
    }
}
