/*
 * Exposes the Java UnityPurchasing class to managed code. A constructor creates a Java instance,
 * and a static Adapter property's getter and setter invoke the Java static getAdapter and
 * setAdapter methods through the shared peer members.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace Com.Unity3d.Services.Purchasing {
	[global::Android.Runtime.Register ("com/unity3d/services/purchasing/UnityPurchasing", DoNotGenerateAcw=true)]
	public class UnityPurchasing : global::Java.Lang.Object {
		/// <summary>
		/// Shared by the constructor and the Adapter accessors; class_ref reads the Java class
		/// handle from it.
		/// </summary>
		internal static readonly global::Java.Interop.JniPeerMembers _members = new global::Android.Runtime.XAPeerMembers ("com/unity3d/services/purchasing/UnityPurchasing", typeof (UnityPurchasing));

		internal static IntPtr class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Wraps an existing Java object handle with the given ownership instead of creating a new
		/// one.
		/// </summary>
		protected UnityPurchasing (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		[global::Android.Runtime.Register (".ctor", "()V", "")]
		public unsafe UnityPurchasing () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// A handle already set means the Java object exists, so creation is skipped.
			if (Handle != IntPtr.Zero)
				return;

			// SetHandle must run between StartCreateInstance and FinishCreateInstance, so the
			// finishing step sees this peer's handle; the peer takes ownership of the returned
			// local reference.
			var __r = _members.InstanceMethods.StartCreateInstance ("()V", GetType (), null);
			SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
			_members.InstanceMethods.FinishCreateInstance ("()V", this, null);
		}

		public static unsafe global::Com.Unity3d.Services.Purchasing.Core.IPurchasingAdapter Adapter {
			[global::Android.Runtime.Register ("getAdapter", "()Lcom/unity3d/services/purchasing/core/IPurchasingAdapter;", "GetGetAdapterHandler")]
			get {
				// The lookup key is the Java method name and its JNI signature joined by a dot.
				const string __id = "getAdapter.()Lcom/unity3d/services/purchasing/core/IPurchasingAdapter;";
				try {

					var __rm = _members.StaticMethods.InvokeObjectMethod (__id, null);
					// TransferLocalRef hands the returned local reference to the wrapper, which
					// manages it from here.
					return global::Java.Lang.Object.GetObject<global::Com.Unity3d.Services.Purchasing.Core.IPurchasingAdapter> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
				} finally {
				}
			}
			[global::Android.Runtime.Register ("setAdapter", "(Lcom/unity3d/services/purchasing/core/IPurchasingAdapter;)V", "GetSetAdapter_Lcom_unity3d_services_purchasing_core_IPurchasingAdapter_Handler")]
			set {
				const string __id = "setAdapter.(Lcom/unity3d/services/purchasing/core/IPurchasingAdapter;)V";
				try {
					JniArgumentValue* __args = stackalloc JniArgumentValue [1];
					// A null adapter is passed to Java as a null reference.
					__args [0] = new JniArgumentValue ((value == null) ? IntPtr.Zero : ((global::Java.Lang.Object) value).Handle);
					_members.StaticMethods.InvokeVoidMethod (__id, __args);
				} finally {
				}
			}
		}

	}
}
