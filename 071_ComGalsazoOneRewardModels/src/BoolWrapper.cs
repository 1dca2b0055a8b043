using System;
using Android.Runtime;

namespace Com.Galsazo.One.Reward.Models
{
	// Metadata.xml XPath class reference: path="/api/package[@name='com.galsazo.one.reward.models']/class[@name='BoolWrapper']"
	[global::Android.Runtime.Register ("com/galsazo/one/reward/models/BoolWrapper", DoNotGenerateAcw=true)]
	public class BoolWrapper : global::Java.Lang.Object {


		// AUTO-GENERATED FIELDS. DO NOT EDIT OR REUSE!

		[Register ("value")]
		public bool Value {
			get {
				return _members.InstanceFields.GetBooleanValue ("value.Z", this);
			}
			set {
				_members.InstanceFields.SetValue ("value.Z", this, value);
			}
		}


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

		protected BoolWrapper (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

		static readonly global::Java.Interop.JniPeerMembers _members =  new XAPeerMembers ("com/galsazo/one/reward/models/BoolWrapper", typeof (BoolWrapper));

		[Register (".ctor", "()V", "")]
		public unsafe BoolWrapper ()
			: base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			if (Handle != IntPtr.Zero)
				return;
			var __r = _members.InstanceMethods.StartCreateInstance ("()V", GetType (), null);
			SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
			_members.InstanceMethods.FinishCreateInstance ("()V", this, null);
		}


	}

}
