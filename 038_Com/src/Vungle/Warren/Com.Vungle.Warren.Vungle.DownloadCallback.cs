/*
 * Binds a Java download callback interface to .NET in both directions. .NET code implements or
 * calls IDownloadCallback, and the invoker wraps a Java object that implements it. Calls from Java
 * enter through the static n_ methods, which the handler getters hand to the runtime as cached
 * delegates; each looks up the managed object for the handle, converts the file or throwable and
 * the string, and calls the interface method. Calls from .NET go the other way: the invoker looks
 * up the Java method id once on its held class reference, makes a Java string, calls the method
 * and frees that string.
 */
using System;
using Android.Runtime;

namespace Com.Vungle.Warren
{
	public partial class Vungle
	{
		/// <java-name>com/vungle/warren/Vungle$DownloadCallback</java-name>
		[global::Android.Runtime.Register ("com/vungle/warren/Vungle$DownloadCallback", "", "Com.Vungle.Warren.Vungle/IDownloadCallbackInvoker")]
		public interface IDownloadCallback : IJavaObject, System.IDisposable
		{

			/// <java-name>onDownloadCompleted</java-name>
			[global::Android.Runtime.Register ("onDownloadCompleted", "(Ljava/io/File;Ljava/lang/String;)V", "GetOnDownloadCompleted_Ljava_io_File_Ljava_lang_String_Handler:Com.Vungle.Warren.Vungle/IDownloadCallbackInvoker, IronSourceVungleAdapter_v4.1.4-Android")]
			void OnDownloadCompleted (global::Java.IO.File? p0, string? p1);

			/// <summary>
			/// The failure reports a throwable and a string, either of which the signature allows
			/// to be null.
			/// </summary>
			[global::Android.Runtime.Register ("onDownloadFailed", "(Ljava/lang/Throwable;Ljava/lang/String;)V", "GetOnDownloadFailed_Ljava_lang_Throwable_Ljava_lang_String_Handler:Com.Vungle.Warren.Vungle/IDownloadCallbackInvoker, IronSourceVungleAdapter_v4.1.4-Android")]
			void OnDownloadFailed (global::Java.Lang.Throwable? p0, string? p1);
		}

		/// <summary>
		/// The runtime builds this invoker from a handle when a Java object implementing the
		/// callback reaches .NET code.
		/// </summary>
		[global::Android.Runtime.Register ("com/vungle/warren/Vungle$DownloadCallback", DoNotGenerateAcw=true)]
		internal class IDownloadCallbackInvoker : global::Java.Lang.Object, global::Com.Vungle.Warren.Vungle.IDownloadCallback
		{

			/// <summary>
			/// Found once per type and shared by every invoker; Validate checks each incoming
			/// handle against it.
			/// </summary>
			static IntPtr java_class_ref = JNIEnv.FindClass ("com/vungle/warren/Vungle$DownloadCallback");

			IntPtr class_ref;

			protected override IntPtr ThresholdClass {
				get { return class_ref; }
			}

			protected override global::System.Type ThresholdType {
				get { return typeof (IDownloadCallbackInvoker); }
			}

			public static new global::Com.Vungle.Warren.Vungle.IDownloadCallback? GetObject (IntPtr handle, JniHandleOwnership transfer)
			{
				return global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Vungle.IDownloadCallback> (handle, transfer);
			}

			/// <summary>
			/// Runs inside the base constructor call, so a handle of the wrong class throws
			/// InvalidCastException before anything wraps it.
			/// </summary>
			static IntPtr Validate (IntPtr handle)
			{
				if (!JNIEnv.IsInstanceOf (handle, java_class_ref))
					throw new InvalidCastException (string.Format ("Unable to convert instance of type '{0}' to type '{1}'.",
							JNIEnv.GetClassNameFromInstance (handle), "com.vungle.warren.Vungle.DownloadCallback"));
				return handle;
			}

			/// <summary>
			/// Frees the global class reference before base disposal; zeroing it makes a second
			/// Dispose skip the delete.
			/// </summary>
			protected override void Dispose (bool disposing)
			{
				if (this.class_ref != IntPtr.Zero)
					JNIEnv.DeleteGlobalRef (this.class_ref);
				this.class_ref = IntPtr.Zero;
				base.Dispose (disposing);
			}

			public IDownloadCallbackInvoker (IntPtr handle, JniHandleOwnership transfer) : base (Validate (handle), transfer)
			{
				// Promotes the object's own class to a global reference that lives until Dispose,
				// then frees the short-lived local one.
				IntPtr local_ref = JNIEnv.GetObjectClass (Handle);
				this.class_ref = JNIEnv.NewGlobalRef (local_ref);
				JNIEnv.DeleteLocalRef (local_ref);
			}

			static Delegate? cb_onDownloadCompleted_Ljava_io_File_Ljava_lang_String_;
#pragma warning disable 0169
			/// <summary>
			/// Builds the delegate on the first request and caches it in the static field, so later
			/// requests reuse that same delegate.
			/// </summary>
			static Delegate GetOnDownloadCompleted_Ljava_io_File_Ljava_lang_String_Handler ()
			{
				if (cb_onDownloadCompleted_Ljava_io_File_Ljava_lang_String_ is null)
					cb_onDownloadCompleted_Ljava_io_File_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr, IntPtr>) n_OnDownloadCompleted_Ljava_io_File_Ljava_lang_String_);
				return cb_onDownloadCompleted_Ljava_io_File_Ljava_lang_String_;
			}

			static void n_OnDownloadCompleted_Ljava_io_File_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, IntPtr native_p1)
			{
				// DoNotTransfer leaves ownership of the incoming handles with the Java side.
				global::Com.Vungle.Warren.Vungle.IDownloadCallback? __this = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Vungle.IDownloadCallback> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
				global::Java.IO.File? p0 = global::Java.Lang.Object.GetObject<global::Java.IO.File> (native_p0, JniHandleOwnership.DoNotTransfer);
				string? p1 = JNIEnv.GetString (native_p1, JniHandleOwnership.DoNotTransfer);
				__this.OnDownloadCompleted (p0, p1);
			}
#pragma warning restore 0169

			IntPtr id_onDownloadCompleted_Ljava_io_File_Ljava_lang_String_;
			public unsafe void OnDownloadCompleted (global::Java.IO.File? p0, string? p1)
			{
				// A zero id means it has not been looked up yet; after the first call the id is
				// reused from the field.
				if (id_onDownloadCompleted_Ljava_io_File_Ljava_lang_String_ == IntPtr.Zero)
					id_onDownloadCompleted_Ljava_io_File_Ljava_lang_String_ = JNIEnv.GetMethodID (class_ref, "onDownloadCompleted", "(Ljava/io/File;Ljava/lang/String;)V");
				// The Java copy of p1 is a local reference, freed once the call returns.
				IntPtr native_p1 = JNIEnv.NewString (p1);
				// Arguments go in the Java signature's order: the file, then the string.
				JValue* __args = stackalloc JValue [2];
				__args [0] = new JValue (p0);
				__args [1] = new JValue (native_p1);
				JNIEnv.CallVoidMethod (Handle, id_onDownloadCompleted_Ljava_io_File_Ljava_lang_String_, __args);
				JNIEnv.DeleteLocalRef (native_p1);
			}

			static Delegate? cb_onDownloadFailed_Ljava_lang_Throwable_Ljava_lang_String_;
#pragma warning disable 0169
			static Delegate GetOnDownloadFailed_Ljava_lang_Throwable_Ljava_lang_String_Handler ()
			{
				if (cb_onDownloadFailed_Ljava_lang_Throwable_Ljava_lang_String_ is null)
					cb_onDownloadFailed_Ljava_lang_Throwable_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr, IntPtr>) n_OnDownloadFailed_Ljava_lang_Throwable_Ljava_lang_String_);
				return cb_onDownloadFailed_Ljava_lang_Throwable_Ljava_lang_String_;
			}

			static void n_OnDownloadFailed_Ljava_lang_Throwable_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, IntPtr native_p1)
			{
				// Mirrors the completed path, with a throwable in place of the file.
				global::Com.Vungle.Warren.Vungle.IDownloadCallback? __this = (global::Com.Vungle.Warren.Vungle.IDownloadCallback?)global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Vungle.IDownloadCallback> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
				global::Java.Lang.Throwable? p0 = global::Java.Lang.Object.GetObject<global::Java.Lang.Throwable> (native_p0, JniHandleOwnership.DoNotTransfer);
				string? p1 = JNIEnv.GetString (native_p1, JniHandleOwnership.DoNotTransfer);
				__this.OnDownloadFailed (p0, p1);
			}
#pragma warning restore 0169

			IntPtr id_onDownloadFailed_Ljava_lang_Throwable_Ljava_lang_String_;
			public unsafe void OnDownloadFailed (global::Java.Lang.Throwable? p0, string? p1)
			{
				// Same lookup-once rule as OnDownloadCompleted, with its own id field.
				if (id_onDownloadFailed_Ljava_lang_Throwable_Ljava_lang_String_ == IntPtr.Zero)
					id_onDownloadFailed_Ljava_lang_Throwable_Ljava_lang_String_ = JNIEnv.GetMethodID (class_ref, "onDownloadFailed", "(Ljava/lang/Throwable;Ljava/lang/String;)V");
				IntPtr native_p1 = JNIEnv.NewString (p1);
				JValue* __args = stackalloc JValue [2];
				__args [0] = new JValue (p0);
				__args [1] = new JValue (native_p1);
				JNIEnv.CallVoidMethod (Handle, id_onDownloadFailed_Ljava_lang_Throwable_Ljava_lang_String_, __args);
				// The string's local reference is freed only after CallVoidMethod, because the
				// Java method reads it during the call.
				JNIEnv.DeleteLocalRef (native_p1);
			}

		}
	}
}
