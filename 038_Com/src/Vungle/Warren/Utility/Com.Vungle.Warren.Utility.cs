/*
 * Exposes four Java utility types to managed code: file helpers, an unzip helper, and a view
 * helper with a nested enum of asset kinds. Each static method looks up its Java method ID once
 * into a static field, packs its arguments into a stack array of JValue, and calls the Java static
 * method through the class reference that FindClass caches per type. Results come back as local
 * references, which the wrappers take over with TransferLocalRef. Unzip is the one method that
 * creates Java objects for its arguments, and it deletes them afterwards. Code outside this
 * assembly can get Asset values for GetBitmap only from the enum's properties, ValueOf or Values.
 */
using System;
using Android.Runtime;

namespace Com.Vungle.Warren.Utility
{
	// Metadata.xml XPath class reference: path="/api/package[@name='com.vungle.warren.utility']/class[@name='FileUtility']"
	[global::Android.Runtime.Register ("com/vungle/warren/utility/FileUtility", DoNotGenerateAcw=true)]
	public class FileUtility : global::Java.Lang.Object {
		/// <summary>
		/// Starts at zero; class_ref fills it on first use and returns the cached handle
		/// afterwards, so each member below looks up the Java class only once.
		/// </summary>
		internal static IntPtr java_class_handle;
		internal static IntPtr class_ref {
			get {
				return JNIEnv.FindClass ("com/vungle/warren/utility/FileUtility", ref java_class_handle);
			}
		}

		/// <summary>
		/// Java.Lang.Object compares these two values with the instance's runtime type to tell this
		/// bound type apart from a managed subclass.
		/// </summary>
		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		protected override global::System.Type ThresholdType {
			get { return typeof (FileUtility); }
		}

		/// <summary>
		/// The runtime uses this constructor to wrap a Java object that already exists; the
		/// transfer value says whether the wrapper takes over the given reference.
		/// </summary>
		protected FileUtility (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}
		// Metadata.xml XPath constructor reference: path="/api/package[@name='com.vungle.warren.utility']/class[@name='FileUtility']/constructor[@name='FileUtility' and count(parameter)=0]"
		[global::Android.Runtime.Register (".ctor", "()V", "")]
		public FileUtility () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// A handle is already set when the Java object was created first and the managed
			// constructor is running afterwards, so no second Java object is made.
			if (Handle != IntPtr.Zero)
				return;

			try {
				// For a managed subclass, the Java object is created from the subclass type, so
				// the instance is backed by a Java peer of that subclass and not by a plain
				// FileUtility.
				if (GetType () != typeof (FileUtility)) {
					SetHandle (
							JNIEnv.StartCreateInstance (GetType (), "()V"),
							JniHandleOwnership.TransferLocalRef);
					JNIEnv.FinishCreateInstance (Handle, "()V");
					return;
				}
				// The constructor ID is looked up on the first construction of this exact type and
				// reused by every later one.
				if (id_ctor == IntPtr.Zero)
					id_ctor = JNIEnv.GetMethodID (class_ref, "<init>", "()V");
				// TransferLocalRef hands the new local reference to this wrapper, which then owns
				// it; FinishCreateInstance then runs the Java constructor on that object.
				SetHandle (
						JNIEnv.StartCreateInstance (class_ref, id_ctor),
						JniHandleOwnership.TransferLocalRef);
				JNIEnv.FinishCreateInstance (Handle, class_ref, id_ctor);
			} finally {
			}
		}

		static IntPtr id_ctor;

		/// <summary>
		/// Each method ID field below starts at zero and is set on the first call of its method;
		/// the signature string used in the lookup must match the Java method exactly.
		/// </summary>
		static IntPtr id_closeQuietly_Ljava_io_Closeable_;
		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.utility']/class[@name='FileUtility']/method[@name='closeQuietly' and count(parameter)=1 and parameter[1][@type='java.io.Closeable']]"
		[global::Android.Runtime.Register ("closeQuietly", "(Ljava/io/Closeable;)V", "")]
		public static unsafe void CloseQuietly (global::Java.IO.ICloseable closeable)
		{
			if (id_closeQuietly_Ljava_io_Closeable_ == IntPtr.Zero)
				id_closeQuietly_Ljava_io_Closeable_ = JNIEnv.GetStaticMethodID (class_ref, "closeQuietly", "(Ljava/io/Closeable;)V");
			// There is one slot per Java parameter; the wrapper passes its existing JNI handle, so
			// this method creates no reference and frees none.
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (closeable);
			JNIEnv.CallStaticVoidMethod  (class_ref, id_closeQuietly_Ljava_io_Closeable_, __args);
		}

		static IntPtr id_delete_Ljava_io_File_;
		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.utility']/class[@name='FileUtility']/method[@name='delete' and count(parameter)=1 and parameter[1][@type='java.io.File']]"
		[global::Android.Runtime.Register ("delete", "(Ljava/io/File;)V", "")]
		public static unsafe void Delete (global::Java.IO.File f)
		{
			if (id_delete_Ljava_io_File_ == IntPtr.Zero)
				id_delete_Ljava_io_File_ = JNIEnv.GetStaticMethodID (class_ref, "delete", "(Ljava/io/File;)V");
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (f);
			JNIEnv.CallStaticVoidMethod  (class_ref, id_delete_Ljava_io_File_, __args);
		}

		static IntPtr id_extractBytes_Ljava_io_File_;
		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.utility']/class[@name='FileUtility']/method[@name='extractBytes' and count(parameter)=1 and parameter[1][@type='java.io.File']]"
		[global::Android.Runtime.Register ("extractBytes", "(Ljava/io/File;)[B", "")]
		public static unsafe byte[] ExtractBytes (global::Java.IO.File file)
		{
			if (id_extractBytes_Ljava_io_File_ == IntPtr.Zero)
				id_extractBytes_Ljava_io_File_ = JNIEnv.GetStaticMethodID (class_ref, "extractBytes", "(Ljava/io/File;)[B");
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (file);
			// The Java byte array comes back as a local reference; GetArray copies its elements
			// into a new managed byte[], and TransferLocalRef lets it release that Java reference
			// once the copy is made.
			var __rm = (byte[]) JNIEnv.GetArray (JNIEnv.CallStaticObjectMethod  (class_ref, id_extractBytes_Ljava_io_File_, __args), JniHandleOwnership.TransferLocalRef, typeof (byte));
			return __rm;
		}

		/// <summary>
		/// Same call pattern as Delete, with the folder as the only argument and no result returned
		/// to managed code.
		/// </summary>
		static IntPtr id_printDirectoryTree_Ljava_io_File_;
		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.utility']/class[@name='FileUtility']/method[@name='printDirectoryTree' and count(parameter)=1 and parameter[1][@type='java.io.File']]"
		[global::Android.Runtime.Register ("printDirectoryTree", "(Ljava/io/File;)V", "")]
		public static unsafe void PrintDirectoryTree (global::Java.IO.File folder)
		{
			if (id_printDirectoryTree_Ljava_io_File_ == IntPtr.Zero)
				id_printDirectoryTree_Ljava_io_File_ = JNIEnv.GetStaticMethodID (class_ref, "printDirectoryTree", "(Ljava/io/File;)V");
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (folder);
			JNIEnv.CallStaticVoidMethod  (class_ref, id_printDirectoryTree_Ljava_io_File_, __args);
		}

	}

	// Metadata.xml XPath class reference: path="/api/package[@name='com.vungle.warren.utility']/class[@name='UnzipUtility']"
	[global::Android.Runtime.Register ("com/vungle/warren/utility/UnzipUtility", DoNotGenerateAcw=true)]
	public class UnzipUtility : global::Java.Lang.Object {
		/// <summary>
		/// Uses the same lazy lookup as FileUtility, but with a cache of its own, so the two
		/// classes never share a handle.
		/// </summary>
		internal static IntPtr java_class_handle;
		internal static IntPtr class_ref {
			get {
				return JNIEnv.FindClass ("com/vungle/warren/utility/UnzipUtility", ref java_class_handle);
			}
		}

		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		protected override global::System.Type ThresholdType {
			get { return typeof (UnzipUtility); }
		}

		protected UnzipUtility (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}
		// Metadata.xml XPath constructor reference: path="/api/package[@name='com.vungle.warren.utility']/class[@name='UnzipUtility']/constructor[@name='UnzipUtility' and count(parameter)=0]"
		[global::Android.Runtime.Register (".ctor", "()V", "")]
		public UnzipUtility () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// Same three paths as the FileUtility constructor: an existing handle returns at once,
			// a managed subclass builds its own peer, and this exact type uses the cached
			// constructor ID.
			if (Handle != IntPtr.Zero)
				return;

			try {
				if (GetType () != typeof (UnzipUtility)) {
					SetHandle (
							JNIEnv.StartCreateInstance (GetType (), "()V"),
							JniHandleOwnership.TransferLocalRef);
					JNIEnv.FinishCreateInstance (Handle, "()V");
					return;
				}
				if (id_ctor == IntPtr.Zero)
					id_ctor = JNIEnv.GetMethodID (class_ref, "<init>", "()V");
				SetHandle (
						JNIEnv.StartCreateInstance (class_ref, id_ctor),
						JniHandleOwnership.TransferLocalRef);
				JNIEnv.FinishCreateInstance (Handle, class_ref, id_ctor);
			} finally {
			}
		}

		static IntPtr id_ctor;

		static IntPtr id_unzip_Ljava_lang_String_Ljava_lang_String_;
		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.utility']/class[@name='UnzipUtility']/method[@name='unzip' and count(parameter)=2 and parameter[1][@type='java.lang.String'] and parameter[2][@type='java.lang.String']]"
		[global::Android.Runtime.Register ("unzip", "(Ljava/lang/String;Ljava/lang/String;)V", "")]
		public static unsafe void Unzip (string zipFilePath, string destDirectory)
		{
			if (id_unzip_Ljava_lang_String_Ljava_lang_String_ == IntPtr.Zero)
				id_unzip_Ljava_lang_String_Ljava_lang_String_ = JNIEnv.GetStaticMethodID (class_ref, "unzip", "(Ljava/lang/String;Ljava/lang/String;)V");
			// Managed strings must become Java strings before the call, and each NewString returns
			// a local reference that this method owns and must free.
			IntPtr native_zipFilePath = JNIEnv.NewString (zipFilePath);
			IntPtr native_destDirectory = JNIEnv.NewString (destDirectory);
			// The finally block deletes both string references even when the Java call throws, so
			// repeated calls do not pile up entries in the JNI local reference table.
			try {
				JValue* __args = stackalloc JValue [2];
				__args [0] = new JValue (native_zipFilePath);
				__args [1] = new JValue (native_destDirectory);
				JNIEnv.CallStaticVoidMethod  (class_ref, id_unzip_Ljava_lang_String_Ljava_lang_String_, __args);
			} finally {
				JNIEnv.DeleteLocalRef (native_zipFilePath);
				JNIEnv.DeleteLocalRef (native_destDirectory);
			}
		}

	}

	// Metadata.xml XPath class reference: path="/api/package[@name='com.vungle.warren.utility']/class[@name='ViewUtility']"
	[global::Android.Runtime.Register ("com/vungle/warren/utility/ViewUtility", DoNotGenerateAcw=true)]
	public class ViewUtility : global::Java.Lang.Object {
		// Metadata.xml XPath class reference: path="/api/package[@name='com.vungle.warren.utility']/class[@name='ViewUtility.Asset']"
		[global::Android.Runtime.Register ("com/vungle/warren/utility/ViewUtility$Asset", DoNotGenerateAcw=true)]
		public sealed class Asset : global::Java.Lang.Enum {
			/// <summary>
			/// Only the field ID is cached; every access reads the Java static field again and
			/// wraps the returned local reference with GetObject, which takes it over.
			/// </summary>
			[global::Android.Runtime.Register ("close")]
			public static global::Com.Vungle.Warren.Utility.ViewUtility.Asset Close {
				get {
					if (close_jfieldId == IntPtr.Zero)
						close_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "close", "Lcom/vungle/warren/utility/ViewUtility$Asset;");
					IntPtr __ret = JNIEnv.GetStaticObjectField (class_ref, close_jfieldId);
					return global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Utility.ViewUtility.Asset> (__ret, JniHandleOwnership.TransferLocalRef);
				}
			}

			static IntPtr close_jfieldId;

			/// <summary>
			/// Same read-and-wrap pattern as Close, looking up the Java field named cta with the
			/// nested class's type signature.
			/// </summary>
			[global::Android.Runtime.Register ("cta")]
			public static global::Com.Vungle.Warren.Utility.ViewUtility.Asset Cta {
				get {
					if (cta_jfieldId == IntPtr.Zero)
						cta_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "cta", "Lcom/vungle/warren/utility/ViewUtility$Asset;");
					IntPtr __ret = JNIEnv.GetStaticObjectField (class_ref, cta_jfieldId);
					return global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Utility.ViewUtility.Asset> (__ret, JniHandleOwnership.TransferLocalRef);
				}
			}

			static IntPtr cta_jfieldId;

			/// <summary>
			/// The Java field name keeps its camel case, so the lookup uses ctaDisabled exactly as
			/// written.
			/// </summary>
			[global::Android.Runtime.Register ("ctaDisabled")]
			public static global::Com.Vungle.Warren.Utility.ViewUtility.Asset CtaDisabled {
				get {
					if (ctaDisabled_jfieldId == IntPtr.Zero)
						ctaDisabled_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "ctaDisabled", "Lcom/vungle/warren/utility/ViewUtility$Asset;");
					IntPtr __ret = JNIEnv.GetStaticObjectField (class_ref, ctaDisabled_jfieldId);
					return global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Utility.ViewUtility.Asset> (__ret, JniHandleOwnership.TransferLocalRef);
				}
			}

			static IntPtr ctaDisabled_jfieldId;

			[global::Android.Runtime.Register ("mute")]
			public static global::Com.Vungle.Warren.Utility.ViewUtility.Asset Mute {
				get {
					if (mute_jfieldId == IntPtr.Zero)
						mute_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "mute", "Lcom/vungle/warren/utility/ViewUtility$Asset;");
					IntPtr __ret = JNIEnv.GetStaticObjectField (class_ref, mute_jfieldId);
					return global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Utility.ViewUtility.Asset> (__ret, JniHandleOwnership.TransferLocalRef);
				}
			}

			static IntPtr mute_jfieldId;

			[global::Android.Runtime.Register ("privacy")]
			public static global::Com.Vungle.Warren.Utility.ViewUtility.Asset Privacy {
				get {
					if (privacy_jfieldId == IntPtr.Zero)
						privacy_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "privacy", "Lcom/vungle/warren/utility/ViewUtility$Asset;");
					IntPtr __ret = JNIEnv.GetStaticObjectField (class_ref, privacy_jfieldId);
					return global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Utility.ViewUtility.Asset> (__ret, JniHandleOwnership.TransferLocalRef);
				}
			}

			static IntPtr privacy_jfieldId;

			/// <summary>
			/// The Java field is unMute, with a capital M, and the lookup string must use that
			/// spelling.
			/// </summary>
			[global::Android.Runtime.Register ("unMute")]
			public static global::Com.Vungle.Warren.Utility.ViewUtility.Asset UnMute {
				get {
					if (unMute_jfieldId == IntPtr.Zero)
						unMute_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "unMute", "Lcom/vungle/warren/utility/ViewUtility$Asset;");
					IntPtr __ret = JNIEnv.GetStaticObjectField (class_ref, unMute_jfieldId);
					return global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Utility.ViewUtility.Asset> (__ret, JniHandleOwnership.TransferLocalRef);
				}
			}

			static IntPtr unMute_jfieldId;

			/// <summary>
			/// Cache for the nested Java type; the $ in the name is the JNI way of naming an inner
			/// class, so ViewUtility and Asset resolve to two different classes.
			/// </summary>
			internal static IntPtr java_class_handle;
			internal static IntPtr class_ref {
				get {
					return JNIEnv.FindClass ("com/vungle/warren/utility/ViewUtility$Asset", ref java_class_handle);
				}
			}

			protected override IntPtr ThresholdClass {
				get { return class_ref; }
			}

			protected override global::System.Type ThresholdType {
				get { return typeof (Asset); }
			}

			/// <summary>
			/// The constructor is internal, so code outside this assembly can get Asset values only
			/// from the static properties, ValueOf or Values.
			/// </summary>
			internal Asset (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
			{
			}

			static IntPtr id_valueOf_Ljava_lang_String_;
			// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.utility']/class[@name='ViewUtility.Asset']/method[@name='valueOf' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
			[global::Android.Runtime.Register ("valueOf", "(Ljava/lang/String;)Lcom/vungle/warren/utility/ViewUtility$Asset;", "")]
			public static unsafe global::Com.Vungle.Warren.Utility.ViewUtility.Asset ValueOf (string name)
			{
				if (id_valueOf_Ljava_lang_String_ == IntPtr.Zero)
					id_valueOf_Ljava_lang_String_ = JNIEnv.GetStaticMethodID (class_ref, "valueOf", "(Ljava/lang/String;)Lcom/vungle/warren/utility/ViewUtility$Asset;");
				// The name is matched against the Java constant names, not the managed ones:
				// ValueOf("ctaDisabled") returns the same constant as CtaDisabled, while
				// "CtaDisabled" matches no constant, and Java's Enum.valueOf rejects it with an
				// exception.
				IntPtr native_name = JNIEnv.NewString (name);
				try {
					JValue* __args = stackalloc JValue [1];
					__args [0] = new JValue (native_name);
					var __rm = global::Java.Lang.Object.GetObject<global::Com.Vungle.Warren.Utility.ViewUtility.Asset> (JNIEnv.CallStaticObjectMethod  (class_ref, id_valueOf_Ljava_lang_String_, __args), JniHandleOwnership.TransferLocalRef);
					return __rm;
				} finally {
					// This runs after GetObject has already taken over the result, so it frees
					// only the argument string and leaves the returned value alone.
					JNIEnv.DeleteLocalRef (native_name);
				}
			}

			static IntPtr id_values;
			// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.utility']/class[@name='ViewUtility.Asset']/method[@name='values' and count(parameter)=0]"
			[global::Android.Runtime.Register ("values", "()[Lcom/vungle/warren/utility/ViewUtility$Asset;", "")]
			public static unsafe global::Com.Vungle.Warren.Utility.ViewUtility.Asset[] Values ()
			{
				if (id_values == IntPtr.Zero)
					id_values = JNIEnv.GetStaticMethodID (class_ref, "values", "()[Lcom/vungle/warren/utility/ViewUtility$Asset;");
				// Values takes no arguments, so the call passes no JValue array; GetArray builds a
				// managed array with one Asset wrapper for each element of the returned Java array
				// and releases the Java reference.
				var __rm = (global::Com.Vungle.Warren.Utility.ViewUtility.Asset[]) JNIEnv.GetArray (JNIEnv.CallStaticObjectMethod  (class_ref, id_values), JniHandleOwnership.TransferLocalRef, typeof (global::Com.Vungle.Warren.Utility.ViewUtility.Asset));
				return __rm;
			}

		}


		/// <summary>
		/// ViewUtility keeps its own cache, separate from the nested Asset's cache, because the two
		/// names refer to different Java classes.
		/// </summary>
		internal static IntPtr java_class_handle;
		internal static IntPtr class_ref {
			get {
				return JNIEnv.FindClass ("com/vungle/warren/utility/ViewUtility", ref java_class_handle);
			}
		}

		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		protected override global::System.Type ThresholdType {
			get { return typeof (ViewUtility); }
		}

		protected ViewUtility (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}
		// Metadata.xml XPath constructor reference: path="/api/package[@name='com.vungle.warren.utility']/class[@name='ViewUtility']/constructor[@name='ViewUtility' and count(parameter)=0]"
		[global::Android.Runtime.Register (".ctor", "()V", "")]
		public ViewUtility () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// Same construction logic as FileUtility and UnzipUtility, keyed to the ViewUtility
			// type and its own id_ctor.
			if (Handle != IntPtr.Zero)
				return;

			try {
				if (GetType () != typeof (ViewUtility)) {
					SetHandle (
							JNIEnv.StartCreateInstance (GetType (), "()V"),
							JniHandleOwnership.TransferLocalRef);
					JNIEnv.FinishCreateInstance (Handle, "()V");
					return;
				}
				if (id_ctor == IntPtr.Zero)
					id_ctor = JNIEnv.GetMethodID (class_ref, "<init>", "()V");
				SetHandle (
						JNIEnv.StartCreateInstance (class_ref, id_ctor),
						JniHandleOwnership.TransferLocalRef);
				JNIEnv.FinishCreateInstance (Handle, class_ref, id_ctor);
			} finally {
			}
		}

		static IntPtr id_ctor;

		static IntPtr id_getBitmap_Lcom_vungle_warren_utility_ViewUtility_Asset_Landroid_content_Context_;
		// Metadata.xml XPath method reference: path="/api/package[@name='com.vungle.warren.utility']/class[@name='ViewUtility']/method[@name='getBitmap' and count(parameter)=2 and parameter[1][@type='com.vungle.warren.utility.ViewUtility.Asset'] and parameter[2][@type='android.content.Context']]"
		[global::Android.Runtime.Register ("getBitmap", "(Lcom/vungle/warren/utility/ViewUtility$Asset;Landroid/content/Context;)Landroid/graphics/Bitmap;", "")]
		public static unsafe global::Android.Graphics.Bitmap GetBitmap (global::Com.Vungle.Warren.Utility.ViewUtility.Asset asset, global::Android.Content.Context context)
		{
			// The method ID is cached after the first call; the signature ties the first argument
			// to the nested Asset type and the second to an Android Context.
			if (id_getBitmap_Lcom_vungle_warren_utility_ViewUtility_Asset_Landroid_content_Context_ == IntPtr.Zero)
				id_getBitmap_Lcom_vungle_warren_utility_ViewUtility_Asset_Landroid_content_Context_ = JNIEnv.GetStaticMethodID (class_ref, "getBitmap", "(Lcom/vungle/warren/utility/ViewUtility$Asset;Landroid/content/Context;)Landroid/graphics/Bitmap;");
			// The asset goes first and the context second, matching the order of the parameters in
			// the JNI signature above.
			JValue* __args = stackalloc JValue [2];
			__args [0] = new JValue (asset);
			__args [1] = new JValue (context);
			// The Java Bitmap comes back as a local reference, which GetObject takes over with
			// TransferLocalRef and wraps as a managed Bitmap.
			global::Android.Graphics.Bitmap __ret = global::Java.Lang.Object.GetObject<global::Android.Graphics.Bitmap> (JNIEnv.CallStaticObjectMethod  (class_ref, id_getBitmap_Lcom_vungle_warren_utility_ViewUtility_Asset_Landroid_content_Context_, __args), JniHandleOwnership.TransferLocalRef);
			return __ret;
		}

	}
}
