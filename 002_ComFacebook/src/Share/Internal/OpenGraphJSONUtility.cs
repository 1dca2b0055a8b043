/*
 * Lets C# code call a Java utility class that turns Open Graph actions and arbitrary values into
 * JSON, with photos handed to a pluggable photo processor. IPhotoJSONProcessor is the C# face of
 * the Java processor interface. Its invoker class wraps Java implementations so C# code can call
 * them, and its static handler lets Java call back into C# implementations. The outer class
 * reaches the Java singleton and its two static conversion methods through the shared _members
 * cache. Each call follows one pattern: pack handles into JNI slots, invoke by exact signature,
 * wrap the returned local reference, and keep the arguments alive until the call returns.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace Com.Facebook.Share.Internal {
	// Metadata.xml XPath class reference: path="/api/package[@name='com.facebook.share.internal']/class[@name='OpenGraphJSONUtility']"
	[global::Android.Runtime.Register ("com/facebook/share/internal/OpenGraphJSONUtility", DoNotGenerateAcw=true)]
	public sealed partial class OpenGraphJSONUtility : global::Java.Lang.Object {
		// Metadata.xml XPath interface reference: path="/api/package[@name='com.facebook.share.internal']/class[@name='OpenGraphJSONUtility']/interface[@name='OpenGraphJSONUtility.PhotoJSONProcessor']"
		[Register ("com/facebook/share/internal/OpenGraphJSONUtility$PhotoJSONProcessor", "", "Com.Facebook.Share.Internal.OpenGraphJSONUtility/IPhotoJSONProcessorInvoker")]
		public partial interface IPhotoJSONProcessor : IJavaObject, IJavaPeerable {
			/// <summary>
			/// The third Register argument names the static handler method and the invoker type;
			/// together they connect a Java call on a C# implementation to this method.
			/// </summary>
			[Register ("toJSONObject", "(Lcom/facebook/share/model/SharePhoto;)Lorg/json/JSONObject;", "GetToJSONObject_Lcom_facebook_share_model_SharePhoto_Handler:Com.Facebook.Share.Internal.OpenGraphJSONUtility/IPhotoJSONProcessorInvoker, Bindings.Facebook.Common.Android")]
			global::Org.Json.JSONObject? ToJSONObject (global::Com.Facebook.Share.Model.SharePhoto? photo);

		}

		[global::Android.Runtime.Register ("com/facebook/share/internal/OpenGraphJSONUtility$PhotoJSONProcessor", DoNotGenerateAcw=true)]
		internal partial class IPhotoJSONProcessorInvoker : global::Java.Lang.Object, IPhotoJSONProcessor {
			/// <summary>
			/// Lookups for the Java interface type itself, used to check incoming handles and to
			/// report the managed peer type.
			/// </summary>
			static readonly JniPeerMembers _members = new XAPeerMembers ("com/facebook/share/internal/OpenGraphJSONUtility$PhotoJSONProcessor", typeof (IPhotoJSONProcessorInvoker));

			static IntPtr java_class_ref {
				get {
					return _members.JniPeerType.PeerReference.Handle;
				}
			}

			public override global::Java.Interop.JniPeerMembers JniPeerMembers {
				get { return _members; }
			}

			protected override IntPtr ThresholdClass {
				// Returns the runtime class of the wrapped Java object, held per instance, rather
				// than the interface class.
				get { return class_ref; }
			}

			protected override global::System.Type ThresholdType {
				get { return _members.ManagedPeerType; }
			}

			/// <summary>
			/// Global reference to the wrapped object's actual Java class, created in the
			/// constructor and released in Dispose.
			/// </summary>
			IntPtr class_ref;

			public static global::Com.Facebook.Share.Internal.OpenGraphJSONUtility.IPhotoJSONProcessor? GetObject (IntPtr handle, JniHandleOwnership transfer)
			{
				// Returns an existing peer for the handle when one is registered, otherwise a new
				// wrapper.
				return global::Java.Lang.Object.GetObject<global::Com.Facebook.Share.Internal.OpenGraphJSONUtility.IPhotoJSONProcessor> (handle, transfer);
			}

			static IntPtr Validate (IntPtr handle)
			{
				// Runs before the base constructor takes the handle, so a Java object that does
				// not implement the interface is rejected with InvalidCastException before the
				// wrapper owns it.
				if (!JNIEnv.IsInstanceOf (handle, java_class_ref))
					throw new InvalidCastException (string.Format ("Unable to convert instance of type '{0}' to type '{1}'.",
							JNIEnv.GetClassNameFromInstance (handle), "com.facebook.share.internal.OpenGraphJSONUtility.PhotoJSONProcessor"));
				return handle;
			}

			protected override void Dispose (bool disposing)
			{
				// The global reference is deleted at most once; it is set to zero so a repeated
				// Dispose does not free it again.
				if (this.class_ref != IntPtr.Zero)
					JNIEnv.DeleteGlobalRef (this.class_ref);
				this.class_ref = IntPtr.Zero;
				base.Dispose (disposing);
			}

			public IPhotoJSONProcessorInvoker (IntPtr handle, JniHandleOwnership transfer) : base (Validate (handle), transfer)
			{
				// GetObjectClass returns a local reference, which is promoted to a global one so
				// the class stays valid across calls; the local reference is then deleted.
				IntPtr local_ref = JNIEnv.GetObjectClass (Handle);
				this.class_ref = JNIEnv.NewGlobalRef (local_ref);
				JNIEnv.DeleteLocalRef (local_ref);
			}

			/// <summary>
			/// Cached delegate, created once and shared by all implementations, so it can be handed
			/// to JNI repeatedly without building a new one each time.
			/// </summary>
			static Delegate? cb_toJSONObject_Lcom_facebook_share_model_SharePhoto_;
#pragma warning disable 0169
			static Delegate GetToJSONObject_Lcom_facebook_share_model_SharePhoto_Handler ()
			{
				// Builds the delegate lazily on first request; JNINativeWrapper wraps it so
				// managed exceptions are handled at the JNI boundary instead of crossing into Java
				// unhandled.
				if (cb_toJSONObject_Lcom_facebook_share_model_SharePhoto_ == null)
					cb_toJSONObject_Lcom_facebook_share_model_SharePhoto_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_L) n_ToJSONObject_Lcom_facebook_share_model_SharePhoto_);
				return cb_toJSONObject_Lcom_facebook_share_model_SharePhoto_;
			}

			static IntPtr n_ToJSONObject_Lcom_facebook_share_model_SharePhoto_ (IntPtr jnienv, IntPtr native__this, IntPtr native_photo)
			{
				// Both incoming references are borrowed from the Java caller, so DoNotTransfer
				// leaves them to be released by JNI rather than by the wrappers.
				global::Com.Facebook.Share.Internal.OpenGraphJSONUtility.IPhotoJSONProcessor __this = global::Java.Lang.Object.GetObject<global::Com.Facebook.Share.Internal.OpenGraphJSONUtility.IPhotoJSONProcessor> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
				global::Com.Facebook.Share.Model.SharePhoto? photo = global::Java.Lang.Object.GetObject<global::Com.Facebook.Share.Model.SharePhoto> (native_photo, JniHandleOwnership.DoNotTransfer);
				// The C# result is turned into a new local reference for Java to receive; a null
				// result gives a zero handle, which Java sees as null.
				return JNIEnv.ToLocalJniHandle (__this.ToJSONObject (photo));
			}
#pragma warning restore 0169

			/// <summary>
			/// Per-instance cache of the method ID, looked up on the wrapped object's own class so
			/// the call reaches that class's implementation.
			/// </summary>
			IntPtr id_toJSONObject_Lcom_facebook_share_model_SharePhoto_;
			public unsafe global::Org.Json.JSONObject? ToJSONObject (global::Com.Facebook.Share.Model.SharePhoto? photo)
			{
				// The ID is resolved only on the first call, then reused by later calls on this
				// wrapper.
				if (id_toJSONObject_Lcom_facebook_share_model_SharePhoto_ == IntPtr.Zero)
					id_toJSONObject_Lcom_facebook_share_model_SharePhoto_ = JNIEnv.GetMethodID (class_ref, "toJSONObject", "(Lcom/facebook/share/model/SharePhoto;)Lorg/json/JSONObject;");
				JValue* __args = stackalloc JValue [1];
				// A null photo is passed to Java as a zero handle.
				__args [0] = new JValue (photo == null ? IntPtr.Zero : ((global::Java.Lang.Object) photo).Handle);
				// The returned local reference is owned by the new JSONObject peer; a null Java
				// result becomes null.
				return global::Java.Lang.Object.GetObject<global::Org.Json.JSONObject> (JNIEnv.CallObjectMethod  (((global::Java.Lang.Object) this).Handle, id_toJSONObject_Lcom_facebook_share_model_SharePhoto_, __args), JniHandleOwnership.TransferLocalRef);
			}

		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.facebook.share.internal']/class[@name='OpenGraphJSONUtility']/field[@name='INSTANCE']"
		[Register ("INSTANCE")]
		public static unsafe global::Com.Facebook.Share.Internal.OpenGraphJSONUtility? Instance {
			get {
				// Field name and JNI descriptor must match the Java singleton field exactly.
				const string __id = "INSTANCE.Lcom/facebook/share/internal/OpenGraphJSONUtility;";
				var __v = _members.StaticFields.GetObjectValue (__id);
				// The field is read through JNI on every access, and the peer takes ownership of
				// the local reference.
				return global::Java.Lang.Object.GetObject<global::Com.Facebook.Share.Internal.OpenGraphJSONUtility> (__v.Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		/// <summary>
		/// Shared lookup cache for the outer utility class, separate from the invoker's cache for
		/// the interface.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("com/facebook/share/internal/OpenGraphJSONUtility", typeof (OpenGraphJSONUtility));

		internal static IntPtr class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		protected override IntPtr ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Wraps the Java singleton for the runtime; C# code gets it through Instance.
		/// </summary>
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Advanced)]
		internal OpenGraphJSONUtility (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.facebook.share.internal']/class[@name='OpenGraphJSONUtility']/method[@name='toJSONObject' and count(parameter)=2 and parameter[1][@type='com.facebook.share.model.ShareOpenGraphAction'] and parameter[2][@type='com.facebook.share.internal.OpenGraphJSONUtility.PhotoJSONProcessor']]"
		[Register ("toJSONObject", "(Lcom/facebook/share/model/ShareOpenGraphAction;Lcom/facebook/share/internal/OpenGraphJSONUtility$PhotoJSONProcessor;)Lorg/json/JSONObject;", "")]
		public static unsafe global::Org.Json.JSONObject? ToJSONObject (global::Com.Facebook.Share.Model.ShareOpenGraphAction? action, global::Com.Facebook.Share.Internal.OpenGraphJSONUtility.IPhotoJSONProcessor? photoJSONProcessor)
		{
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [2];
				__args [0] = new JniArgumentValue (action == null ? IntPtr.Zero : ((global::Java.Lang.Object) action).Handle);
				// The processor is cast to Java.Lang.Object to reach its handle, so a C#
				// implementation must derive from Java.Lang.Object or the cast throws
				// InvalidCastException.
				__args [1] = new JniArgumentValue (photoJSONProcessor == null ? IntPtr.Zero : ((global::Java.Lang.Object) photoJSONProcessor).Handle);
				var __rm = _members.StaticMethods.InvokeObjectMethod ("toJSONObject.(Lcom/facebook/share/model/ShareOpenGraphAction;Lcom/facebook/share/internal/OpenGraphJSONUtility$PhotoJSONProcessor;)Lorg/json/JSONObject;", __args);
				// A null Java result is returned as null.
				return global::Java.Lang.Object.GetObject<global::Org.Json.JSONObject> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				global::System.GC.KeepAlive (action);
				global::System.GC.KeepAlive (photoJSONProcessor);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.facebook.share.internal']/class[@name='OpenGraphJSONUtility']/method[@name='toJSONValue' and count(parameter)=2 and parameter[1][@type='java.lang.Object'] and parameter[2][@type='com.facebook.share.internal.OpenGraphJSONUtility.PhotoJSONProcessor']]"
		[Register ("toJSONValue", "(Ljava/lang/Object;Lcom/facebook/share/internal/OpenGraphJSONUtility$PhotoJSONProcessor;)Ljava/lang/Object;", "")]
		public static unsafe global::Java.Lang.Object? ToJSONValue (global::Java.Lang.Object? value, global::Com.Facebook.Share.Internal.OpenGraphJSONUtility.IPhotoJSONProcessor? photoJSONProcessor)
		{
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [2];
				__args [0] = new JniArgumentValue (value == null ? IntPtr.Zero : ((global::Java.Lang.Object) value).Handle);
				__args [1] = new JniArgumentValue (photoJSONProcessor == null ? IntPtr.Zero : ((global::Java.Lang.Object) photoJSONProcessor).Handle);
				var __rm = _members.StaticMethods.InvokeObjectMethod ("toJSONValue.(Ljava/lang/Object;Lcom/facebook/share/internal/OpenGraphJSONUtility$PhotoJSONProcessor;)Ljava/lang/Object;", __args);
				// The value comes back typed only as Java.Lang.Object; callers need a JNI-aware
				// cast to reach a more specific binding type.
				return global::Java.Lang.Object.GetObject<global::Java.Lang.Object> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				// Both arguments stay reachable until the Java call has returned, even if it
				// throws.
				global::System.GC.KeepAlive (value);
				global::System.GC.KeepAlive (photoJSONProcessor);
			}
		}
	}
}
