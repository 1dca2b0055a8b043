/*
 * Wraps a Java job class that is built from a Storage object and that can describe and run a job
 * for a placement ID. The constructor creates the matching Java instance. MakeJobInfo and OnRunJob
 * forward to the Java methods after caching their IDs in static fields on first use. Java calls
 * onRunJob back into managed code through the handler named in its Register attribute, which
 * unwraps the bundle and job runner handles and dispatches to the virtual OnRunJob.
 */
using System;
using Android.OS;
using Android.Runtime;
using Com.Vungle.Warren;
using Com.Vungle.Warren.Tasks;
using Java.Lang;
using Object = Java.Lang.Object;

namespace Com.Vungle.Warren.Tasks
{
    [Register("com/vungle/warren/tasks/DownloadJob", DoNotGenerateAcw = true)]
    public class DownloadJob : Object, IJob
    {
        /// <summary>
        /// Cached handle to the Java class, filled on the first read of class_ref.
        /// </summary>
        internal new static IntPtr java_class_handle;

        internal static IntPtr class_ref {
            get {
                return JNIEnv.FindClass ("com/vungle/warren/tasks/DownloadJob", ref java_class_handle);
            }
        }

        protected override IntPtr ThresholdClass {
            get { return class_ref; }
        }

        protected override Type ThresholdType {
            get { return typeof (DownloadJob); }
        }

        static IntPtr id_ctor_Lcom_vungle_warren_Storage_;

        /// <summary>
        /// Wraps an existing Java reference; transfer says whether this wrapper releases it.
        /// </summary>
        protected DownloadJob(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }
        
        [Register (".ctor", "(Lcom/vungle/warren/Storage;)V", "")]
        public unsafe DownloadJob (Storage storage) : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
        {
            // If a handle is already set, a Java object is already attached, and making another
            // would bind two Java objects to one wrapper.
            if (Handle != IntPtr.Zero)
                return;

            JValue* __args = stackalloc JValue [1];
            __args [0] = new JValue (storage);
            // A managed subclass needs a Java object of its own peer type, so the object is
            // created from GetType() and the signature rather than from this class's cached
            // constructor ID.
            if (GetType () != typeof (DownloadJob)) {
                SetHandle (
                    JNIEnv.StartCreateInstance (GetType (), "(Lcom/vungle/warren/Storage;)V", __args),
                    JniHandleOwnership.TransferLocalRef
                );
                // Creation is split into start and finish so that the Java object is allocated and
                // bound to this wrapper before its constructor runs.
                JNIEnv.FinishCreateInstance (Handle, "(Lcom/vungle/warren/Storage;)V", __args);
                return;
            }

            // Only an object of exactly this type reaches this point, so the cached constructor ID
            // for this class is used.
            if (id_ctor_Lcom_vungle_warren_Storage_ == IntPtr.Zero)
                id_ctor_Lcom_vungle_warren_Storage_ = JNIEnv.GetMethodID (class_ref, "<init>", "(Lcom/vungle/warren/Storage;)V");
            SetHandle (
                JNIEnv.StartCreateInstance (class_ref, id_ctor_Lcom_vungle_warren_Storage_, __args),
                JniHandleOwnership.TransferLocalRef
            );
            JNIEnv.FinishCreateInstance (Handle, class_ref, id_ctor_Lcom_vungle_warren_Storage_, __args);
        }

        static IntPtr id_makeJobInfo_Ljava_lang_String_Z;
        [Register ("makeJobInfo", "(Ljava/lang/String;Z)Lcom/vungle/warren/tasks/JobInfo;", "")]
        public static unsafe JobInfo MakeJobInfo (string placementID, bool retry)
        {
            if (id_makeJobInfo_Ljava_lang_String_Z == IntPtr.Zero)
                id_makeJobInfo_Ljava_lang_String_Z = JNIEnv.GetStaticMethodID (class_ref, "makeJobInfo", "(Ljava/lang/String;Z)Lcom/vungle/warren/tasks/JobInfo;");
            // The managed string becomes a new Java local reference, which the finally block
            // deletes even if the call throws. For example, MakeJobInfo("p1", true) passes that
            // string and true as the two JValues.
            IntPtr native_placementID = JNIEnv.NewString (placementID);
            try {
                JValue* __args = stackalloc JValue [2];
                __args [0] = new JValue (native_placementID);
                __args [1] = new JValue (retry);
                // TransferLocalRef gives the returned JobInfo wrapper ownership of the local
                // reference from the call.
                var __ret = GetObject<JobInfo>(JNIEnv.CallStaticObjectMethod  (class_ref, id_makeJobInfo_Ljava_lang_String_Z, __args), JniHandleOwnership.TransferLocalRef);
                return __ret;
            } finally {
                JNIEnv.DeleteLocalRef (native_placementID);
            }
        }
        static Delegate cb_onRunJob_Landroid_os_Bundle_Lcom_vungle_warren_tasks_JobRunner_;
#pragma warning disable 0169
        /// <summary>
        /// The delegate is created once, on the first request, and the same instance is returned
        /// afterwards.
        /// </summary>
        static Delegate GetOnRunJob_Landroid_os_Bundle_Lcom_vungle_warren_tasks_JobRunner_Handler() {
            if (cb_onRunJob_Landroid_os_Bundle_Lcom_vungle_warren_tasks_JobRunner_ == null)
                cb_onRunJob_Landroid_os_Bundle_Lcom_vungle_warren_tasks_JobRunner_ = JNINativeWrapper.CreateDelegate((Func<IntPtr, IntPtr, IntPtr, IntPtr, int>) n_OnRunJob_Landroid_os_Bundle_Lcom_vungle_warren_tasks_JobRunner_);
            return cb_onRunJob_Landroid_os_Bundle_Lcom_vungle_warren_tasks_JobRunner_;
        }

        static int n_OnRunJob_Landroid_os_Bundle_Lcom_vungle_warren_tasks_JobRunner_(IntPtr jnienv, IntPtr native__this, IntPtr native__params, IntPtr native_jobRunner)
        {
            // All three references stay owned by the Java caller, so each is wrapped with
            // DoNotTransfer.
            var __this = GetObject<DownloadJob> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            var @params = GetObject<Bundle> (native__params, JniHandleOwnership.DoNotTransfer);
            var jobRunner = GetObject<IJobRunner> (native_jobRunner, JniHandleOwnership.DoNotTransfer);
            int __ret = __this.OnRunJob (@params, jobRunner);
            return __ret;
        }
#pragma warning restore 0169

        static IntPtr id_onRunJob_Landroid_os_Bundle_Lcom_vungle_warren_tasks_JobRunner_;
        [Register ("onRunJob", "(Landroid/os/Bundle;Lcom/vungle/warren/tasks/JobRunner;)I", "GetOnRunJob_Landroid_os_Bundle_Lcom_vungle_warren_tasks_JobRunner_Handler")]
        public virtual unsafe int OnRunJob (Bundle @params, IJobRunner jobRunner)
        {
            if (id_onRunJob_Landroid_os_Bundle_Lcom_vungle_warren_tasks_JobRunner_ == IntPtr.Zero)
                id_onRunJob_Landroid_os_Bundle_Lcom_vungle_warren_tasks_JobRunner_ = JNIEnv.GetMethodID (class_ref, "onRunJob", "(Landroid/os/Bundle;Lcom/vungle/warren/tasks/JobRunner;)I");
                
            JValue* __args = stackalloc JValue [2];
            __args [0] = new JValue (@params);
            __args [1] = new JValue (jobRunner);
            int __ret;
            // For an object of exactly this type, a virtual Java call is made. A managed subclass
            // calls the Java method non-virtually, so that dispatch does not loop back into its
            // own override.
            if (GetType () == ThresholdType)
                __ret = JNIEnv.CallIntMethod  (Handle, id_onRunJob_Landroid_os_Bundle_Lcom_vungle_warren_tasks_JobRunner_, __args);
            else
                __ret = JNIEnv.CallNonvirtualIntMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "onRunJob", "(Landroid/os/Bundle;Lcom/vungle/warren/tasks/JobRunner;)I"), __args);
            return __ret;
        }
    }
}
