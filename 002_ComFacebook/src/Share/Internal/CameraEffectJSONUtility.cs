/*
 * Lets C# code call a Java utility class that converts camera-effect arguments to and from
 * org.json JSONObject values. Each static call packs its managed argument into one JNI argument
 * slot and invokes the Java static method through the shared _members cache, naming it by an exact
 * name-and-signature string. It then wraps the returned local reference in a managed peer. The
 * Instance property reads the Java singleton field the same way, and _members is the only state
 * the class keeps.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace Com.Facebook.Share.Internal {
	// Metadata.xml XPath class reference: path="/api/package[@name='com.facebook.share.internal']/class[@name='CameraEffectJSONUtility']"
	[global::Android.Runtime.Register ("com/facebook/share/internal/CameraEffectJSONUtility", DoNotGenerateAcw=true)]
	public sealed partial class CameraEffectJSONUtility : global::Java.Lang.Object {

		// Metadata.xml XPath field reference: path="/api/package[@name='com.facebook.share.internal']/class[@name='CameraEffectJSONUtility']/field[@name='INSTANCE']"
		[Register ("INSTANCE")]
		public static unsafe global::Com.Facebook.Share.Internal.CameraEffectJSONUtility? Instance {
			get {
				// The key joins the Java field name to its JNI type descriptor; if either differs
				// from the Java class, the lookup fails at run time instead of at build time.
				const string __id = "INSTANCE.Lcom/facebook/share/internal/CameraEffectJSONUtility;";
				var __v = _members.StaticFields.GetObjectValue (__id);
				// TransferLocalRef hands the new local reference to the wrapper, so no other code
				// may delete it; a null Java field yields a zero handle and a null result.
				return global::Java.Lang.Object.GetObject<global::Com.Facebook.Share.Internal.CameraEffectJSONUtility> (__v.Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		/// <summary>
		/// Caches the Java class and every field and method ID looked up through it, so each
		/// signature is resolved once and then shared by all calls in this class.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("com/facebook/share/internal/CameraEffectJSONUtility", typeof (CameraEffectJSONUtility));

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
		/// The runtime uses this constructor to wrap a Java object that already exists; the class
		/// has no public constructor, so C# code reaches the Java singleton only through Instance.
		/// </summary>
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Advanced)]
		internal CameraEffectJSONUtility (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.facebook.share.internal']/class[@name='CameraEffectJSONUtility']/method[@name='convertToCameraEffectArguments' and count(parameter)=1 and parameter[1][@type='org.json.JSONObject']]"
		[Register ("convertToCameraEffectArguments", "(Lorg/json/JSONObject;)Lcom/facebook/share/model/CameraEffectArguments;", "")]
		public static unsafe global::Com.Facebook.Share.Model.CameraEffectArguments ConvertToCameraEffectArguments (global::Org.Json.JSONObject jsonObject)
		{
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				// A null argument becomes a zero handle, which the Java method receives as null.
				__args [0] = new JniArgumentValue (jsonObject == null ? IntPtr.Zero : ((global::Java.Lang.Object) jsonObject).Handle);
				var __rm = _members.StaticMethods.InvokeObjectMethod ("convertToCameraEffectArguments.(Lorg/json/JSONObject;)Lcom/facebook/share/model/CameraEffectArguments;", __args);
				// The returned reference is taken over by the wrapper; a null Java result gives a
				// null C# value even though the return type is not marked nullable.
				return global::Java.Lang.Object.GetObject<global::Com.Facebook.Share.Model.CameraEffectArguments> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				// Keeps the managed wrapper, and so the Java reference behind its handle, from
				// being collected before the JNI call returns.
				global::System.GC.KeepAlive (jsonObject);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.facebook.share.internal']/class[@name='CameraEffectJSONUtility']/method[@name='convertToJSON' and count(parameter)=1 and parameter[1][@type='com.facebook.share.model.CameraEffectArguments']]"
		[Register ("convertToJSON", "(Lcom/facebook/share/model/CameraEffectArguments;)Lorg/json/JSONObject;", "")]
		public static unsafe global::Org.Json.JSONObject ConvertToJSON (global::Com.Facebook.Share.Model.CameraEffectArguments arguments)
		{
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (arguments == null ? IntPtr.Zero : arguments.Handle);
				var __rm = _members.StaticMethods.InvokeObjectMethod ("convertToJSON.(Lcom/facebook/share/model/CameraEffectArguments;)Lorg/json/JSONObject;", __args);
				// The result is wrapped as a managed JSONObject peer, reusing an existing peer
				// where the runtime already holds one for that Java object.
				return global::Java.Lang.Object.GetObject<global::Org.Json.JSONObject> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				// Runs even if the Java method throws, so the argument stays reachable for the
				// whole call.
				global::System.GC.KeepAlive (arguments);
			}
		}
	}
}
