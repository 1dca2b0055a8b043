/*
 * Lets C# code call a Java class that turns a call UUID and share content into an Android Bundle
 * of dialog parameters. The parameterless constructor allocates a matching Java object unless the
 * peer already has a handle. The static Create packs its arguments, calls the Java method by its
 * exact signature through the shared _members cache, and wraps the result.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace Com.Facebook.Share.Internal {
	// Metadata.xml XPath class reference: path="/api/package[@name='com.facebook.share.internal']/class[@name='NativeDialogParameters']"
	[global::Android.Runtime.Register ("com/facebook/share/internal/NativeDialogParameters", DoNotGenerateAcw=true)]
	public partial class NativeDialogParameters : global::Java.Lang.Object {
		/// <summary>
		/// Shared lookup cache for this Java class; the strings passed to it must match the Java
		/// names and JNI descriptors exactly.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("com/facebook/share/internal/NativeDialogParameters", typeof (NativeDialogParameters));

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
		/// Lets the runtime or a subclass wrap a Java instance that already exists, without
		/// creating a new one.
		/// </summary>
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Advanced)]
		protected NativeDialogParameters (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

		// Metadata.xml XPath constructor reference: path="/api/package[@name='com.facebook.share.internal']/class[@name='NativeDialogParameters']/constructor[@name='NativeDialogParameters' and count(parameter)=0]"
		[Register (".ctor", "()V", "")]
		public unsafe NativeDialogParameters () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// Skips creation when the runtime has already bound this peer to a Java object.
			if (Handle != IntPtr.Zero)
				return;

			try {
				// The runtime type is passed so a derived managed class is instantiated through
				// its own Java class.
				JniObjectReference o = _members.InstanceMethods.StartCreateInstance ("()V", GetType (), null);
				// Ownership of the new local reference moves to this peer before
				// FinishCreateInstance uses the object.
				SetHandle (o.Handle, JniHandleOwnership.TransferLocalRef);
				_members.InstanceMethods.FinishCreateInstance ("()V", this, null);
			} finally {
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.facebook.share.internal']/class[@name='NativeDialogParameters']/method[@name='create' and count(parameter)=3 and parameter[1][@type='java.util.UUID'] and parameter[2][@type='com.facebook.share.model.ShareContent'] and parameter[3][@type='boolean']]"
		[Register ("create", "(Ljava/util/UUID;Lcom/facebook/share/model/ShareContent;Z)Landroid/os/Bundle;", "")]
		public static unsafe global::Android.OS.Bundle Create (global::Java.Util.UUID callId, global::Com.Facebook.Share.Model.ShareContent shareContent, bool shouldFailOnDataError)
		{
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [3];
				// A null argument becomes a zero handle, so Java receives null.
				__args [0] = new JniArgumentValue (callId == null ? IntPtr.Zero : ((global::Java.Lang.Object) callId).Handle);
				__args [1] = new JniArgumentValue (shareContent == null ? IntPtr.Zero : shareContent.Handle);
				__args [2] = new JniArgumentValue (shouldFailOnDataError);
				var __rm = _members.StaticMethods.InvokeObjectMethod ("create.(Ljava/util/UUID;Lcom/facebook/share/model/ShareContent;Z)Landroid/os/Bundle;", __args);
				// The Bundle is returned as a managed peer that owns the local reference; a null
				// Java result becomes null.
				return global::Java.Lang.Object.GetObject<global::Android.OS.Bundle> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				// Keeps the managed arguments reachable so their Java references stay valid during
				// the call.
				global::System.GC.KeepAlive (callId);
				global::System.GC.KeepAlive (shareContent);
			}
		}
	}
}
