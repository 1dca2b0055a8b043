/*
 * Gives a concrete .NET type for wrapping a Java object whose declared type is abstract, so each
 * override forwards to the Java object's own implementation through JNI. Each call looks the
 * method up in the shared member table by a name-plus-signature key and invokes it on the wrapped
 * instance. Any returned local reference is then turned into a managed wrapper that takes
 * ownership of it.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace Com.Facebook.Internal
{
    [global::Android.Runtime.Register ("com/facebook/internal/FacebookDialogBase", DoNotGenerateAcw=true)]
    internal class FacebookDialogBaseInvoker : FacebookDialogBase
    {

        public FacebookDialogBaseInvoker (IntPtr handle, JniHandleOwnership transfer) : base (handle, transfer)
        {
        }

        static readonly JniPeerMembers _members = new XAPeerMembers ("com/facebook/internal/FacebookDialogBase", typeof (FacebookDialogBaseInvoker));

        public override JniPeerMembers JniPeerMembers => _members;

        protected override global::System.Type ThresholdType => _members.ManagedPeerType;

        [global::Android.Runtime.Register ("createBaseAppCall", "()Lcom/facebook/internal/AppCall;", "GetCreateBaseAppCallHandler")]
        protected override unsafe global::Com.Facebook.Internal.AppCall CreateBaseAppCall ()
        {
            const string __id = "createBaseAppCall.()Lcom/facebook/internal/AppCall;";
            // The call dispatches virtually on the Java object, so the subclass's implementation
            // runs; the null argument pointer means the method takes no arguments.
            var __rm = _members.InstanceMethods.InvokeAbstractObjectMethod (__id, this, null);
            // TransferLocalRef hands the returned local reference to the wrapper, which becomes
            // responsible for releasing it.
            return global::Java.Lang.Object.GetObject<Com.Facebook.Internal.AppCall> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
        }

        [global::Android.Runtime.Register ("getOrderedModeHandlers", "()Ljava/util/List;", "GetHack_OrderedModeHandlersHandler")]
        protected override unsafe global::System.Collections.IList Hack_OrderedModeHandlers ()
        {
            const string __id = "getOrderedModeHandlers.()Ljava/util/List;";
            var __rm = _members.InstanceMethods.InvokeAbstractObjectMethod (__id, this, null);
            // Returns the Java list as a non-generic IList, with the same ownership transfer as
            // the call above.
            return global::Android.Runtime.JavaList.FromJniHandle (__rm.Handle, JniHandleOwnership.TransferLocalRef);
        }

        [global::Android.Runtime.Register ("registerCallbackImpl", "(Lcom/facebook/internal/CallbackManagerImpl;Lcom/facebook/FacebookCallback;)V", "GetRegisterCallbackImpl_Lcom_facebook_internal_CallbackManagerImpl_Lcom_facebook_FacebookCallback_Handler")]
        protected override unsafe void RegisterCallbackImpl (global::Com.Facebook.Internal.CallbackManagerImpl callbackManager, global::Com.Facebook.IFacebookCallback callback)
        {
            const string __id = "registerCallbackImpl.(Lcom/facebook/internal/CallbackManagerImpl;Lcom/facebook/FacebookCallback;)V";
            try {
                JniArgumentValue* __args = stackalloc JniArgumentValue [2];
                // Both arguments sit in a two-slot stack buffer, and a null managed argument is
                // passed as a null JNI reference (IntPtr.Zero).
                __args [0] = new JniArgumentValue (((global::Java.Lang.Object) callbackManager) == null ? IntPtr.Zero : ((global::Java.Lang.Object) callbackManager).Handle);
                __args [1] = new JniArgumentValue ((callback == null) ? IntPtr.Zero : ((global::Java.Lang.Object) callback).Handle);
                _members.InstanceMethods.InvokeAbstractVoidMethod (__id, this, __args);
            } finally {
                // Keeps both managed wrappers reachable until the Java call returns, so their
                // handles are not released in the middle of the call.
                GC.KeepAlive (callbackManager);
                GC.KeepAlive (callback);
            }
        }
    }
}
