/*
 * Exposes a Java class to .NET as a sealed peer with no callable members of its own. Its JNI class
 * handle and managed type both come from one shared member table, and instances arise only by
 * wrapping an existing Java reference.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace Com.Facebook.Internal
{
    [global::Android.Runtime.Register ("com/facebook/internal/DialogFeature$DefaultImpls", DoNotGenerateAcw=true)]
    public sealed class DialogFeatureDefaultImpls : Java.Lang.Object
    {
        internal static IntPtr class_ref {
            get {
                return _members.JniPeerType.PeerReference.Handle;
            }
        }

        public override JniPeerMembers JniPeerMembers => _members;

        protected override IntPtr ThresholdClass => _members.JniPeerType.PeerReference.Handle;

        protected override global::System.Type ThresholdType => _members.ManagedPeerType;

        internal DialogFeatureDefaultImpls (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

        /// <summary>
        /// Built once for the type; class_ref and both threshold overrides read their values from
        /// it.
        /// </summary>
        private static readonly JniPeerMembers _members = new XAPeerMembers ("com/facebook/internal/DialogFeature$DefaultImpls", typeof (DialogFeatureDefaultImpls));
    }
}
