/*
 * Wraps the Java class com/vungle/warren/tasks/VungleJobCreator so managed code can build it and
 * call its create method over JNI, and so Java can call back into a managed override of create.
 * The constructor resolves the Java class through class_ref, creates the Java peer and binds its
 * handle to this object. Create then calls the Java method directly, or, for a managed subclass,
 * calls the Java base implementation non-virtually. Calls from Java come in through
 * n_Create_Ljava_lang_String_, whose delegate GetCreate_Ljava_lang_String_Handler builds once.
 * Class and method IDs are looked up on first use and kept in static fields.
 */
using System;
using Android.Runtime;

namespace Com.Vungle.Warren.Tasks {
	// Metadata.xml XPath class reference: path="/api/package[@name='com.vungle.warren.tasks']/class[@name='VungleJobCreator']"
	[global::Android.Runtime.Register("com/vungle/warren/tasks/VungleJobCreator", DoNotGenerateAcw=true)]
	public partial class VungleJobCreator : global::Java.Lang.Object, global::Com.Vungle.Warren.Tasks.IJobCreator {


		/// <summary>
		/// Holds the Java class reference once FindClass has resolved it, so later reads of
		/// class_ref reuse it instead of searching again.
		/// </summary>
		internal static IntPtr java_class_handle;
		internal static IntPtr class_ref {
			get {
				return JNIEnv.FindClass ("com/vungle/warren/tasks/VungleJobCreator", ref java_class_handle);
			}
		}

		/// <summary>
		/// Together with ThresholdType, this tells each call whether the runtime type is exactly
		/// this wrapper. If not, the call goes non-virtually to this Java class, so a managed
		/// override that calls base does not loop back into itself.
		/// </summary>
		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		protected override global::System.Type ThresholdType {
			get { return typeof (VungleJobCreator); }
		}

		/// <summary>
		/// Used to wrap a Java object that already exists; the transfer value decides whether this
		/// wrapper takes over the given reference.
		/// </summary>
		protected VungleJobCreator (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		// Metadata.xml XPath constructor reference: path="/api/package[@name='com.vungle.warren.tasks']/class[@name='VungleJobCreator']/constructor[@name='VungleJobCreator' and count(parameter)=3 and parameter[1][@type='com.vungle.warren.Storage'] and parameter[2][@type='com.vungle.warren.persistence.Designer'] and parameter[3][@type='com.vungle.warren.tasks.ReconfigJob.ReconfigCall']]"
		[Register (".ctor", "(Lcom/vungle/warren/Storage;Lcom/vungle/warren/persistence/Designer;Lcom/vungle/warren/tasks/ReconfigJob$ReconfigCall;)V", "")]
		public unsafe VungleJobCreator (global::Com.Vungle.Warren.Storage storage, global::Com.Vungle.Warren.Persistence.IDesigner designer, global::Com.Vungle.Warren.Tasks.ReconfigJob.IReconfigCall reconfigCall) : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// A non-zero handle means a Java peer is already attached, for example when Java
			// created the object first, so making a second Java instance is skipped.
			if (Handle != IntPtr.Zero)
				return;

			const string __id = "(Lcom/vungle/warren/Storage;Lcom/vungle/warren/persistence/Designer;Lcom/vungle/warren/tasks/ReconfigJob$ReconfigCall;)V";
			try {
				JValue* __args = stackalloc JValue [3];
				__args [0] = new JValue (storage);
				__args [1] = new JValue (designer);
				__args [2] = new JValue (reconfigCall);
				// A managed subclass needs a Java peer of its own type, so the instance is created
				// from GetType() and the signature string, not from this class's cached
				// constructor ID.
				if (GetType () != typeof (VungleJobCreator)) {
					SetHandle (JNIEnv.StartCreateInstance (GetType (), __id, __args), JniHandleOwnership.TransferLocalRef);
					JNIEnv.FinishCreateInstance (Handle, __id, __args);
					return;
				}

				if (id_ctor_Lcom_vungle_warren_Storage_Lcom_vungle_warren_persistence_Designer_Lcom_vungle_warren_tasks_ReconfigJob_ReconfigCall_ == IntPtr.Zero)
					id_ctor_Lcom_vungle_warren_Storage_Lcom_vungle_warren_persistence_Designer_Lcom_vungle_warren_tasks_ReconfigJob_ReconfigCall_ = JNIEnv.GetMethodID (class_ref, "<init>", "(Lcom/vungle/warren/Storage;Lcom/vungle/warren/persistence/Designer;Lcom/vungle/warren/tasks/ReconfigJob$ReconfigCall;)V");
				// TransferLocalRef hands the local reference returned by the creation call to this
				// wrapper, which then owns it.
				SetHandle (JNIEnv.StartCreateInstance (class_ref, id_ctor_Lcom_vungle_warren_Storage_Lcom_vungle_warren_persistence_Designer_Lcom_vungle_warren_tasks_ReconfigJob_ReconfigCall_, __args), JniHandleOwnership.TransferLocalRef);
				JNIEnv.FinishCreateInstance (Handle, class_ref, id_ctor_Lcom_vungle_warren_Storage_Lcom_vungle_warren_persistence_Designer_Lcom_vungle_warren_tasks_ReconfigJob_ReconfigCall_, __args);
			} finally {
			}
		}

		static IntPtr id_ctor_Lcom_vungle_warren_Storage_Lcom_vungle_warren_persistence_Designer_Lcom_vungle_warren_tasks_ReconfigJob_ReconfigCall_;
		#pragma warning disable 0169
		static Delegate cb_create_Ljava_lang_String_;
		#pragma warning restore 0169
		static Delegate GetCreate_Ljava_lang_String_Handler ()
		{
			// The delegate is built on the first request and reused, so every callback from Java
			// shares one instance.
			if (cb_create_Ljava_lang_String_ == null)
				cb_create_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, IntPtr>) n_Create_Ljava_lang_String_);
			return cb_create_Ljava_lang_String_;
		}

		/// <summary>
		/// Java calls this when create runs on an object whose behaviour may be overridden in
		/// managed code. DoNotTransfer leaves the incoming references owned by the Java caller. The
		/// managed result is turned into a local JNI handle for Java to receive.
		/// </summary>
		static IntPtr n_Create_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_tag)
		{
			global::Com.Vungle.Warren.Tasks.VungleJobCreator __this = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Tasks.VungleJobCreator> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			string p0 = JNIEnv.GetString (native_tag, JniHandleOwnership.DoNotTransfer);
			IntPtr __ret = JNIEnv.ToLocalJniHandle (__this.Create (p0));
			return __ret;
		}

#pragma warning disable 0169
		[Register ("create", "(Ljava/lang/String;)Lcom/vungle/warren/tasks/Job;", "GetCreate_Ljava_lang_String_Handler")]
		public virtual unsafe global::Com.Vungle.Warren.Tasks.IJob Create (string tag)
		{
			const string __id = "create.(Ljava/lang/String;)Lcom/vungle/warren/tasks/Job;";
			if (id_create_Ljava_lang_String_ == IntPtr.Zero)
				id_create_Ljava_lang_String_ = JNIEnv.GetMethodID (class_ref, "create", "(Ljava/lang/String;)Lcom/vungle/warren/tasks/Job;");
			// The tag becomes a Java string local reference, and the finally block deletes it
			// whether the call returns or throws.
			IntPtr native_tag = JNIEnv.NewString (tag);
			try {
				JValue* __args = stackalloc JValue [1];
				__args [0] = new JValue (native_tag);
				global::Com.Vungle.Warren.Tasks.IJob __ret;
				// Exact type: a normal virtual call through the cached ID. A subclass instead
				// resolves create on ThresholdClass and calls it non-virtually.
				if (GetType () == ThresholdType)
					__ret = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Tasks.IJob> (JNIEnv.CallObjectMethod  (Handle, id_create_Ljava_lang_String_, __args), JniHandleOwnership.TransferLocalRef);
				else
					__ret = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Tasks.IJob> (JNIEnv.CallNonvirtualObjectMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "create", "(Ljava/lang/String;)Lcom/vungle/warren/tasks/Job;"), __args), JniHandleOwnership.TransferLocalRef);
				return __ret;
			} finally {
				JNIEnv.DeleteLocalRef (native_tag);
			}
		}
#pragma warning restore 0169

		static IntPtr id_create_Ljava_lang_String_;

	}
}
