/*
 * Lets C# code ask a Java class to build an Android Bundle of dialog parameters from a call UUID
 * and share content. The public constructor creates a backing Java object only when the peer has
 * no handle yet. Create forwards its three arguments to the Java static method and wraps the
 * Bundle it returns. Both paths go through the JNI lookups cached in _members.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace Com.Facebook.Share.Internal {
	// Metadata.xml XPath class reference: path="/api/package[@name='com.facebook.share.internal']/class[@name='LegacyNativeDialogParameters']"
	[global::Android.Runtime.Register ("com/facebook/share/internal/LegacyNativeDialogParameters", DoNotGenerateAcw=true)]
	public partial class LegacyNativeDialogParameters : global::Java.Lang.Object {
		/// <summary>
		/// Resolves the Java class once and caches the constructor and method IDs looked up by
		/// signature, for all instances and static calls.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("com/facebook/share/internal/LegacyNativeDialogParameters", typeof (LegacyNativeDialogParameters));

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
		/// Wraps an existing Java instance with the given ownership; subclasses pass both values
		/// through unchanged.
		/// </summary>
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Advanced)]
		protected LegacyNativeDialogParameters (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

		// Metadata.xml XPath constructor reference: path="/api/package[@name='com.facebook.share.internal']/class[@name='LegacyNativeDialogParameters']/constructor[@name='LegacyNativeDialogParameters' and count(parameter)=0]"
		[Register (".ctor", "()V", "")]
		public unsafe LegacyNativeDialogParameters () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// A handle already exists when the runtime builds this peer for a Java object created
			// on the Java side, so a second Java object must not be made.
			if (Handle != IntPtr.Zero)
				return;

			try {
				// Passing GetType() lets a managed subclass be created through its own Java class
				// instead of this base class.
				JniObjectReference o = _members.InstanceMethods.StartCreateInstance ("()V", GetType (), null);
				// The peer takes ownership of the new local reference here, between the two calls,
				// so FinishCreateInstance works on an object already bound to this wrapper.
				SetHandle (o.Handle, JniHandleOwnership.TransferLocalRef);
				_members.InstanceMethods.FinishCreateInstance ("()V", this, null);
			} finally {
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.facebook.share.internal']/class[@name='LegacyNativeDialogParameters']/method[@name='create' and count(parameter)=3 and parameter[1][@type='java.util.UUID'] and parameter[2][@type='com.facebook.share.model.ShareContent'] and parameter[3][@type='boolean']]"
		[Register ("create", "(Ljava/util/UUID;Lcom/facebook/share/model/ShareContent;Z)Landroid/os/Bundle;", "")]
		public static unsafe global::Android.OS.Bundle Create (global::Java.Util.UUID callId, global::Com.Facebook.Share.Model.ShareContent shareContent, bool shouldFailOnDataError)
		{
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [3];
				// The UUID is cast to Java.Lang.Object to reach its handle; a null UUID becomes a
				// zero handle, which Java sees as null.
				__args [0] = new JniArgumentValue (callId == null ? IntPtr.Zero : ((global::Java.Lang.Object) callId).Handle);
				__args [1] = new JniArgumentValue (shareContent == null ? IntPtr.Zero : shareContent.Handle);
				// The bool travels as a JNI boolean; how it affects failures on bad data is
				// decided by the Java method.
				__args [2] = new JniArgumentValue (shouldFailOnDataError);
				var __rm = _members.StaticMethods.InvokeObjectMethod ("create.(Ljava/util/UUID;Lcom/facebook/share/model/ShareContent;Z)Landroid/os/Bundle;", __args);
				return global::Java.Lang.Object.GetObject<global::Android.OS.Bundle> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				// Both reference arguments are kept alive until the Java call has returned, even
				// when it throws.
				global::System.GC.KeepAlive (callId);
				global::System.GC.KeepAlive (shareContent);
			}
		}
	}
}
