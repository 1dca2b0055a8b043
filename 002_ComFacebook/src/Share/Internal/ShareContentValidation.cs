/*
 * Exposes a Java share-content validation class to managed code and lets managed code subclass its
 * nested Validator. The outer sealed class has static entry points that each pass one or two
 * managed peers across JNI as handles and call a static void Java method by name and signature,
 * through the shared JniPeerMembers cache in _members. The nested Validator runs both ways: its
 * virtual Validate overloads call into Java, while each n_ handler, reached through the delegate
 * its handler getter caches, lets Java call back into a managed override. KeepAlive calls in
 * finally blocks keep each argument reachable until its JNI call returns, including when the call
 * throws.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace Com.Facebook.Share.Internal {
	// Metadata.xml XPath class reference: path="/api/package[@name='com.facebook.share.internal']/class[@name='ShareContentValidation']"
	[global::Android.Runtime.Register ("com/facebook/share/internal/ShareContentValidation", DoNotGenerateAcw=true)]
	public sealed class ShareContentValidation : global::Java.Lang.Object {
		/// <summary>
		/// Binds the JNI class name to this managed type; every field read and method call below
		/// looks up its JNI member through this object by the name and signature string in its
		/// __id.
		/// </summary>
		static readonly global::Java.Interop.JniPeerMembers _members = new XAPeerMembers ("com/facebook/share/internal/ShareContentValidation", typeof (ShareContentValidation));

		/// <summary>
		/// The Java static field INSTANCE is read fresh on each get; nothing is cached on the
		/// managed side.
		/// </summary>
		[Register ("INSTANCE")]
		public static global::Com.Facebook.Share.Internal.ShareContentValidation Instance {
			get {
				// The field key joins the field name and its JNI type descriptor with a dot, which
				// is the form the static field lookup expects. TransferLocalRef hands the local
				// reference returned by the read to the wrapper, so the managed side takes
				// ownership of it. If the field holds Java null, the handle is zero and GetObject
				// yields null.
				return global::Java.Lang.Object.GetObject<global::Com.Facebook.Share.Internal.ShareContentValidation> (_members.StaticFields.GetObjectValue ("INSTANCE.Lcom/facebook/share/internal/ShareContentValidation;").Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		/// <summary>
		/// Hides the base member with new so that binding code asking this type for its JNI class
		/// gets this class's handle rather than the base class's.
		/// </summary>
		internal static new IntPtr class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		/// <summary>
		/// Java.Lang.Object routes its own JNI work through this override, so the base class uses
		/// the same member cache as the static methods.
		/// </summary>
		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		/// <summary>
		/// The JNI class handle that the base class compares against when it decides whether the
		/// runtime object is exactly this bound Java class.
		/// </summary>
		protected override IntPtr ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		/// <summary>
		/// Managed counterpart of ThresholdClass: the type the peer members were created for.
		/// </summary>
		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// The only constructor wraps a Java object that already exists; transfer says whether the
		/// wrapper takes over the reference. It is internal and the class is sealed, so managed
		/// code never builds its own Java instance of this class and instead gets one from
		/// Instance.
		/// </summary>
		internal ShareContentValidation (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.facebook.share.internal']/class[@name='ShareContentValidation']/method[@name='validateForApiShare' and count(parameter)=1 and parameter[1][@type='com.facebook.share.model.ShareContent']]"
		[global::Android.Runtime.Register ("validateForApiShare", "(Lcom/facebook/share/model/ShareContent;)V", "")]
		public static unsafe void ValidateForApiShare (global::Com.Facebook.Share.Model.ShareContent content)
		{
			// The key is the Java method name, a dot, and its JNI descriptor; here that descriptor
			// means one ShareContent parameter and a void result, which picks the exact overload
			// on the Java side.
			const string __id = "validateForApiShare.(Lcom/facebook/share/model/ShareContent;)V";
			try {
				// One argument slot on the stack; stackalloc memory is freed when the method
				// returns, so nothing here needs explicit cleanup.
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				// A null content becomes IntPtr.Zero, which Java sees as null; otherwise the
				// peer's JNI handle is passed, with no copy of the Java object made.
				__args [0] = new JniArgumentValue ((content == null) ? IntPtr.Zero : ((global::Java.Lang.Object) content).Handle);
				// The call returns nothing, so a caller sees any result only as a Java exception
				// raised to the managed side, or as nothing when the call completes.
				_members.StaticMethods.InvokeVoidMethod (__id, __args);
			} finally {
				// Keeps the managed peer reachable until the JNI call has returned, so its handle
				// cannot be released while Java is still using it; being in finally, this also
				// holds when the call throws.
				global::System.GC.KeepAlive (content);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.facebook.share.internal']/class[@name='ShareContentValidation']/method[@name='validateForMessage' and count(parameter)=1 and parameter[1][@type='com.facebook.share.model.ShareContent']]"
		[global::Android.Runtime.Register ("validateForMessage", "(Lcom/facebook/share/model/ShareContent;)V", "")]
		public static unsafe void ValidateForMessage (global::Com.Facebook.Share.Model.ShareContent content)
		{
			// Same call shape as ValidateForApiShare, with only the Java method name changed; the
			// descriptor still takes one ShareContent and returns void.
			const string __id = "validateForMessage.(Lcom/facebook/share/model/ShareContent;)V";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				// A null content is passed through as a Java null instead of being rejected on the
				// managed side, so any null handling is left to the Java method.
				__args [0] = new JniArgumentValue ((content == null) ? IntPtr.Zero : ((global::Java.Lang.Object) content).Handle);
				// Dispatch is static, so no instance or Instance field read is needed before
				// calling.
				_members.StaticMethods.InvokeVoidMethod (__id, __args);
			} finally {
				global::System.GC.KeepAlive (content);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.facebook.share.internal']/class[@name='ShareContentValidation']/method[@name='validateForNativeShare' and count(parameter)=1 and parameter[1][@type='com.facebook.share.model.ShareContent']]"
		[global::Android.Runtime.Register ("validateForNativeShare", "(Lcom/facebook/share/model/ShareContent;)V", "")]
		public static unsafe void ValidateForNativeShare (global::Com.Facebook.Share.Model.ShareContent content)
		{
			// Differs from the other ValidateFor methods only in the Java method name it looks up;
			// the argument marshalling is the same.
			const string __id = "validateForNativeShare.(Lcom/facebook/share/model/ShareContent;)V";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue ((content == null) ? IntPtr.Zero : ((global::Java.Lang.Object) content).Handle);
				// Runs even if the invoke throws, so content stays alive for the full span of the
				// call.
				_members.StaticMethods.InvokeVoidMethod (__id, __args);
			} finally {
				global::System.GC.KeepAlive (content);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.facebook.share.internal']/class[@name='ShareContentValidation']/method[@name='validateForStoryShare' and count(parameter)=1 and parameter[1][@type='com.facebook.share.model.ShareContent']]"
		[global::Android.Runtime.Register ("validateForStoryShare", "(Lcom/facebook/share/model/ShareContent;)V", "")]
		public static unsafe void ValidateForStoryShare (global::Com.Facebook.Share.Model.ShareContent content)
		{
			// The key selects validateForStoryShare with a single ShareContent parameter; the
			// static parameter type still accepts any ShareContent peer.
			const string __id = "validateForStoryShare.(Lcom/facebook/share/model/ShareContent;)V";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue ((content == null) ? IntPtr.Zero : ((global::Java.Lang.Object) content).Handle);
				// Any Java exception from this call reaches the caller as a managed exception
				// after the finally block runs.
				_members.StaticMethods.InvokeVoidMethod (__id, __args);
			} finally {
				global::System.GC.KeepAlive (content);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.facebook.share.internal']/class[@name='ShareContentValidation']/method[@name='validateForWebShare' and count(parameter)=1 and parameter[1][@type='com.facebook.share.model.ShareContent']]"
		[global::Android.Runtime.Register ("validateForWebShare", "(Lcom/facebook/share/model/ShareContent;)V", "")]
		public static unsafe void ValidateForWebShare (global::Com.Facebook.Share.Model.ShareContent content)
		{
			// The key selects validateForWebShare; as with its siblings, the key string must match
			// the Java descriptor exactly, or the method lookup fails when the call is made.
			const string __id = "validateForWebShare.(Lcom/facebook/share/model/ShareContent;)V";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue ((content == null) ? IntPtr.Zero : ((global::Java.Lang.Object) content).Handle);
				// Like the other static entry points, this passes no instance, only the one
				// argument slot.
				_members.StaticMethods.InvokeVoidMethod (__id, __args);
			} finally {
				global::System.GC.KeepAlive (content);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.facebook.share.internal']/class[@name='ShareContentValidation']/method[@name='validateMedium' and count(parameter)=2 and parameter[1][@type='com.facebook.share.model.ShareMedia'] and parameter[2][@type='com.facebook.share.internal.ShareContentValidation.Validator']]"
		[global::Android.Runtime.Register ("validateMedium", "(Lcom/facebook/share/model/ShareMedia;Lcom/facebook/share/internal/ShareContentValidation$Validator;)V", "")]
		public static unsafe void ValidateMedium (global::Com.Facebook.Share.Model.ShareMedia medium, global::Com.Facebook.Share.Internal.ShareContentValidation.Validator validator)
		{
			// The descriptor takes a ShareMedia and the nested Validator, referred to by its JNI
			// binary name with the $ separator, and returns void.
			const string __id = "validateMedium.(Lcom/facebook/share/model/ShareMedia;Lcom/facebook/share/internal/ShareContentValidation$Validator;)V";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [2];
				// Both arguments follow the same null rule: a null becomes a Java null, and no
				// managed check runs first.
				__args [0] = new JniArgumentValue ((medium == null) ? IntPtr.Zero : ((global::Java.Lang.Object) medium).Handle);
				// If validator is a managed subclass, its handle points to a Java object of that
				// subclass's Java type, so any validate call Java makes on it can arrive at
				// managed overrides through the n_ handlers below.
				__args [1] = new JniArgumentValue ((validator == null) ? IntPtr.Zero : ((global::Java.Lang.Object) validator).Handle);
				_members.StaticMethods.InvokeVoidMethod (__id, __args);
			} finally {
				// Both peers are kept alive past the call, because either handle may still be in
				// use by Java until InvokeVoidMethod returns.
				global::System.GC.KeepAlive (medium);
				global::System.GC.KeepAlive (validator);
			}
		}

		// Metadata.xml XPath class reference: path="/api/package[@name='com.facebook.share.internal']/class[@name='ShareContentValidation.Validator']"
		[global::Android.Runtime.Register ("com/facebook/share/internal/ShareContentValidation$Validator", DoNotGenerateAcw=true)]
		public class Validator : global::Java.Lang.Object {
			/// <summary>
			/// A separate member cache keyed to the nested Java class, distinct from the outer
			/// class's _members; Validator members must use this one so that lookups resolve
			/// against the nested class.
			/// </summary>
			static readonly global::Java.Interop.JniPeerMembers _members = new XAPeerMembers ("com/facebook/share/internal/ShareContentValidation$Validator", typeof (Validator));

			/// <summary>
			/// Returns the nested class's JNI handle and hides the base member, as the outer class
			/// does.
			/// </summary>
			internal static new IntPtr class_ref {
				get {
					return _members.JniPeerType.PeerReference.Handle;
				}
			}

			public override global::Java.Interop.JniPeerMembers JniPeerMembers {
				get { return _members; }
			}

			/// <summary>
			/// The base class compares this handle and ThresholdType with the object's runtime type
			/// to tell a plain Validator from a managed subclass.
			/// </summary>
			protected override IntPtr ThresholdClass {
				get { return _members.JniPeerType.PeerReference.Handle; }
			}

			protected override global::System.Type ThresholdType {
				get { return _members.ManagedPeerType; }
			}

			/// <summary>
			/// Wraps an existing Java Validator; it is protected, so subclasses can supply it for
			/// the runtime to use when Java hands back an object that has no managed peer yet.
			/// </summary>
			protected Validator (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
			{
			}

			// Metadata.xml XPath constructor reference: path="/api/package[@name='com.facebook.share.internal']/class[@name='ShareContentValidation.Validator']/constructor[@name='ShareContentValidation.Validator' and count(parameter)=0]"
			[global::Android.Runtime.Register (".ctor", "()V", "")]
			public unsafe Validator () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
			{
				// The base constructor may already have attached a handle, as happens when the
				// runtime builds this object for a Java instance that already exists; creating a
				// second Java object in that case would leave two Java instances for one managed
				// peer, so the constructor stops here.
				if (((global::Java.Lang.Object) this).Handle != IntPtr.Zero)
					return;
				// The JNI descriptor of the Java no-argument constructor.
				const string __id = "()V";
				// Passing this.GetType() lets a managed subclass create an instance of its own
				// Java type, not the plain Validator class, which is what makes its overrides
				// reachable from Java.
				var __r = _members.InstanceMethods.StartCreateInstance (__id, this.GetType (), null);
				// Attaches the new Java object to this peer and takes ownership of the local
				// reference before the Java constructor runs, so any callback made during
				// construction already finds this managed object.
				SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
				// Runs the Java constructor on the object StartCreateInstance allocated; the two
				// calls must stay in this order and be paired with the same __id.
				_members.InstanceMethods.FinishCreateInstance (__id, this, null);
			}

			/// <summary>
			/// Cache for the callback delegate that Java uses to reach a managed override of the
			/// camera-effect Validate; it stays null until the handler getter below first runs.
			/// </summary>
			static Delegate cb_validate_Lcom_facebook_share_model_ShareCameraEffectContent_;

			/// <summary>
			/// Named in the Register attribute of the matching Validate, so the runtime calls it
			/// when it registers native methods for a managed subclass that overrides that
			/// overload.
			/// </summary>
			static Delegate GetValidate_Lcom_facebook_share_model_ShareCameraEffectContent_Handler ()
			{
				// Creates the wrapped delegate only once and reuses it afterwards; the cast fixes
				// the delegate type to the handler's JNI parameter list of environment, receiver
				// and one object argument.
				if (cb_validate_Lcom_facebook_share_model_ShareCameraEffectContent_ == null)
					cb_validate_Lcom_facebook_share_model_ShareCameraEffectContent_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_V) n_Validate_Lcom_facebook_share_model_ShareCameraEffectContent_);
				return cb_validate_Lcom_facebook_share_model_ShareCameraEffectContent_;
			}

			/// <summary>
			/// Entry point Java calls for a managed subclass: the first two pointers are the JNI
			/// environment and the Java receiver, and the last is the argument's local reference.
			/// </summary>
			static void n_Validate_Lcom_facebook_share_model_ShareCameraEffectContent_ (IntPtr jnienv, IntPtr native__this, IntPtr native_cameraEffectContent)
			{
				// DoNotTransfer because the local references belong to the calling JNI frame; the
				// lookup finds the managed peer already linked to the Java receiver.
				global::Com.Facebook.Share.Internal.ShareContentValidation.Validator __this = global::Java.Lang.Object.GetObject<global::Com.Facebook.Share.Internal.ShareContentValidation.Validator> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
				// Wraps the argument without taking ownership; a Java null argument arrives as
				// zero and becomes a managed null.
				global::Com.Facebook.Share.Model.ShareCameraEffectContent cameraEffectContent = global::Java.Lang.Object.GetObject<global::Com.Facebook.Share.Model.ShareCameraEffectContent> (native_cameraEffectContent, JniHandleOwnership.DoNotTransfer);
				// Virtual dispatch sends this to the subclass override, or back to the base
				// Validate below if there is none.
				__this.Validate (cameraEffectContent);
			}

			// Metadata.xml XPath method reference: path="/api/package[@name='com.facebook.share.internal']/class[@name='ShareContentValidation.Validator']/method[@name='validate' and count(parameter)=1 and parameter[1][@type='com.facebook.share.model.ShareCameraEffectContent']]"
			[global::Android.Runtime.Register ("validate", "(Lcom/facebook/share/model/ShareCameraEffectContent;)V", "GetValidate_Lcom_facebook_share_model_ShareCameraEffectContent_Handler")]
			public virtual unsafe void Validate (global::Com.Facebook.Share.Model.ShareCameraEffectContent cameraEffectContent)
			{
				// One of several Java overloads named validate; only the descriptor in the key
				// tells them apart, so each managed overload must keep its own descriptor.
				const string __id = "validate.(Lcom/facebook/share/model/ShareCameraEffectContent;)V";
				try {
					JniArgumentValue* __args = stackalloc JniArgumentValue [1];
					__args [0] = new JniArgumentValue ((cameraEffectContent == null) ? IntPtr.Zero : ((global::Java.Lang.Object) cameraEffectContent).Handle);
					// Calls through this instance. When the runtime type is a managed subclass,
					// the call goes to the Java method of this class directly instead of through
					// the subclass's Java override, so a subclass that calls the base method does
					// not loop back through the n_ handler.
					_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
				} finally {
					// Keeps the argument alive; the instance itself stays reachable because it is
					// passed to the invoke.
					global::System.GC.KeepAlive (cameraEffectContent);
				}
			}

			/// <summary>
			/// Delegate cache for the link-content overload; each overload has its own field
			/// because each handler has a different argument type.
			/// </summary>
			static Delegate cb_validate_Lcom_facebook_share_model_ShareLinkContent_;

			static Delegate GetValidate_Lcom_facebook_share_model_ShareLinkContent_Handler ()
			{
				// Lazy creation: on first request the static n_ handler is wrapped, and the same
				// delegate is returned on later requests.
				if (cb_validate_Lcom_facebook_share_model_ShareLinkContent_ == null)
					cb_validate_Lcom_facebook_share_model_ShareLinkContent_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_V) n_Validate_Lcom_facebook_share_model_ShareLinkContent_);
				return cb_validate_Lcom_facebook_share_model_ShareLinkContent_;
			}

			/// <summary>
			/// Java calls this handler with the link-content argument as a raw local reference.
			/// </summary>
			static void n_Validate_Lcom_facebook_share_model_ShareLinkContent_ (IntPtr jnienv, IntPtr native__this, IntPtr native_linkContent)
			{
				global::Com.Facebook.Share.Internal.ShareContentValidation.Validator __this = global::Java.Lang.Object.GetObject<global::Com.Facebook.Share.Internal.ShareContentValidation.Validator> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
				// The argument wrapper is built with DoNotTransfer, so the JNI local reference is
				// released by the caller's frame, not by this wrapper.
				global::Com.Facebook.Share.Model.ShareLinkContent linkContent = global::Java.Lang.Object.GetObject<global::Com.Facebook.Share.Model.ShareLinkContent> (native_linkContent, JniHandleOwnership.DoNotTransfer);
				__this.Validate (linkContent);
			}

			// Metadata.xml XPath method reference: path="/api/package[@name='com.facebook.share.internal']/class[@name='ShareContentValidation.Validator']/method[@name='validate' and count(parameter)=1 and parameter[1][@type='com.facebook.share.model.ShareLinkContent']]"
			[global::Android.Runtime.Register ("validate", "(Lcom/facebook/share/model/ShareLinkContent;)V", "GetValidate_Lcom_facebook_share_model_ShareLinkContent_Handler")]
			public virtual unsafe void Validate (global::Com.Facebook.Share.Model.ShareLinkContent linkContent)
			{
				// Key for the overload taking a link content; changing the parameter type in the
				// key without changing the method would bind the wrong Java overload.
				const string __id = "validate.(Lcom/facebook/share/model/ShareLinkContent;)V";
				try {
					JniArgumentValue* __args = stackalloc JniArgumentValue [1];
					__args [0] = new JniArgumentValue ((linkContent == null) ? IntPtr.Zero : ((global::Java.Lang.Object) linkContent).Handle);
					// Java exceptions thrown by the Java implementation surface here as managed
					// exceptions.
					_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
				} finally {
					global::System.GC.KeepAlive (linkContent);
				}
			}

			/// <summary>
			/// Delegate cache for the single-medium overload.
			/// </summary>
			static Delegate cb_validate_Lcom_facebook_share_model_ShareMedia_;

			static Delegate GetValidate_Lcom_facebook_share_model_ShareMedia_Handler ()
			{
				// The created delegate is kept in the static field, so the wrapper is built at
				// most once per field value.
				if (cb_validate_Lcom_facebook_share_model_ShareMedia_ == null)
					cb_validate_Lcom_facebook_share_model_ShareMedia_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_V) n_Validate_Lcom_facebook_share_model_ShareMedia_);
				return cb_validate_Lcom_facebook_share_model_ShareMedia_;
			}

			/// <summary>
			/// Java's call into a managed override of the medium overload arrives here.
			/// </summary>
			static void n_Validate_Lcom_facebook_share_model_ShareMedia_ (IntPtr jnienv, IntPtr native__this, IntPtr native_medium)
			{
				global::Com.Facebook.Share.Internal.ShareContentValidation.Validator __this = global::Java.Lang.Object.GetObject<global::Com.Facebook.Share.Internal.ShareContentValidation.Validator> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
				global::Com.Facebook.Share.Model.ShareMedia medium = global::Java.Lang.Object.GetObject<global::Com.Facebook.Share.Model.ShareMedia> (native_medium, JniHandleOwnership.DoNotTransfer);
				// The wrapped medium may be null if Java passed null; the override receives it as
				// is.
				__this.Validate (medium);
			}

			// Metadata.xml XPath method reference: path="/api/package[@name='com.facebook.share.internal']/class[@name='ShareContentValidation.Validator']/method[@name='validate' and count(parameter)=1 and parameter[1][@type='com.facebook.share.model.ShareMedia']]"
			[global::Android.Runtime.Register ("validate", "(Lcom/facebook/share/model/ShareMedia;)V", "GetValidate_Lcom_facebook_share_model_ShareMedia_Handler")]
			public virtual unsafe void Validate (global::Com.Facebook.Share.Model.ShareMedia medium)
			{
				// Key for validate with one ShareMedia parameter; ValidateMedium on the outer
				// class takes the same media type together with a Validator.
				const string __id = "validate.(Lcom/facebook/share/model/ShareMedia;)V";
				try {
					JniArgumentValue* __args = stackalloc JniArgumentValue [1];
					__args [0] = new JniArgumentValue ((medium == null) ? IntPtr.Zero : ((global::Java.Lang.Object) medium).Handle);
					// Null media are marshalled as a zero handle, so Java receives null.
					_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
				} finally {
					global::System.GC.KeepAlive (medium);
				}
			}

			/// <summary>
			/// Delegate cache for the media-content overload.
			/// </summary>
			static Delegate cb_validate_Lcom_facebook_share_model_ShareMediaContent_;

			static Delegate GetValidate_Lcom_facebook_share_model_ShareMediaContent_Handler ()
			{
				// Same lazy pattern: the handler is wrapped on first request for this overload
				// only.
				if (cb_validate_Lcom_facebook_share_model_ShareMediaContent_ == null)
					cb_validate_Lcom_facebook_share_model_ShareMediaContent_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_V) n_Validate_Lcom_facebook_share_model_ShareMediaContent_);
				return cb_validate_Lcom_facebook_share_model_ShareMediaContent_;
			}

			/// <summary>
			/// Native entry for the media-content overload; its parameter list matches the delegate
			/// type used in the getter above.
			/// </summary>
			static void n_Validate_Lcom_facebook_share_model_ShareMediaContent_ (IntPtr jnienv, IntPtr native__this, IntPtr native_mediaContent)
			{
				global::Com.Facebook.Share.Internal.ShareContentValidation.Validator __this = global::Java.Lang.Object.GetObject<global::Com.Facebook.Share.Internal.ShareContentValidation.Validator> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
				global::Com.Facebook.Share.Model.ShareMediaContent mediaContent = global::Java.Lang.Object.GetObject<global::Com.Facebook.Share.Model.ShareMediaContent> (native_mediaContent, JniHandleOwnership.DoNotTransfer);
				// Dispatches virtually, so a subclass that overrides only some overloads still
				// gets the base Java path for the rest.
				__this.Validate (mediaContent);
			}

			// Metadata.xml XPath method reference: path="/api/package[@name='com.facebook.share.internal']/class[@name='ShareContentValidation.Validator']/method[@name='validate' and count(parameter)=1 and parameter[1][@type='com.facebook.share.model.ShareMediaContent']]"
			[global::Android.Runtime.Register ("validate", "(Lcom/facebook/share/model/ShareMediaContent;)V", "GetValidate_Lcom_facebook_share_model_ShareMediaContent_Handler")]
			public virtual unsafe void Validate (global::Com.Facebook.Share.Model.ShareMediaContent mediaContent)
			{
				// Key for validate with one ShareMediaContent parameter.
				const string __id = "validate.(Lcom/facebook/share/model/ShareMediaContent;)V";
				try {
					JniArgumentValue* __args = stackalloc JniArgumentValue [1];
					__args [0] = new JniArgumentValue ((mediaContent == null) ? IntPtr.Zero : ((global::Java.Lang.Object) mediaContent).Handle);
					_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
				} finally {
					global::System.GC.KeepAlive (mediaContent);
				}
			}

			/// <summary>
			/// Delegate cache for the action overload.
			/// </summary>
			static Delegate cb_validate_Lcom_facebook_share_model_ShareOpenGraphAction_;

			static Delegate GetValidate_Lcom_facebook_share_model_ShareOpenGraphAction_Handler ()
			{
				// Wraps the action handler once and then reuses it.
				if (cb_validate_Lcom_facebook_share_model_ShareOpenGraphAction_ == null)
					cb_validate_Lcom_facebook_share_model_ShareOpenGraphAction_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_V) n_Validate_Lcom_facebook_share_model_ShareOpenGraphAction_);
				return cb_validate_Lcom_facebook_share_model_ShareOpenGraphAction_;
			}

			/// <summary>
			/// Java reaches a managed override of the action overload through this method.
			/// </summary>
			static void n_Validate_Lcom_facebook_share_model_ShareOpenGraphAction_ (IntPtr jnienv, IntPtr native__this, IntPtr native_openGraphAction)
			{
				global::Com.Facebook.Share.Internal.ShareContentValidation.Validator __this = global::Java.Lang.Object.GetObject<global::Com.Facebook.Share.Internal.ShareContentValidation.Validator> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
				global::Com.Facebook.Share.Model.ShareOpenGraphAction openGraphAction = global::Java.Lang.Object.GetObject<global::Com.Facebook.Share.Model.ShareOpenGraphAction> (native_openGraphAction, JniHandleOwnership.DoNotTransfer);
				// Passes the wrapped action to the virtual method, which a subclass may override.
				__this.Validate (openGraphAction);
			}

			// Metadata.xml XPath method reference: path="/api/package[@name='com.facebook.share.internal']/class[@name='ShareContentValidation.Validator']/method[@name='validate' and count(parameter)=1 and parameter[1][@type='com.facebook.share.model.ShareOpenGraphAction']]"
			[global::Android.Runtime.Register ("validate", "(Lcom/facebook/share/model/ShareOpenGraphAction;)V", "GetValidate_Lcom_facebook_share_model_ShareOpenGraphAction_Handler")]
			public virtual unsafe void Validate (global::Com.Facebook.Share.Model.ShareOpenGraphAction openGraphAction)
			{
				// Key for validate with one ShareOpenGraphAction parameter.
				const string __id = "validate.(Lcom/facebook/share/model/ShareOpenGraphAction;)V";
				try {
					JniArgumentValue* __args = stackalloc JniArgumentValue [1];
					__args [0] = new JniArgumentValue ((openGraphAction == null) ? IntPtr.Zero : ((global::Java.Lang.Object) openGraphAction).Handle);
					_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
				} finally {
					global::System.GC.KeepAlive (openGraphAction);
				}
			}

			/// <summary>
			/// Delegate cache for the content overload that takes a ShareOpenGraphContent.
			/// </summary>
			static Delegate cb_validate_Lcom_facebook_share_model_ShareOpenGraphContent_;

			static Delegate GetValidate_Lcom_facebook_share_model_ShareOpenGraphContent_Handler ()
			{
				// Created only when first requested, at registration time for a subclass that
				// overrides this overload.
				if (cb_validate_Lcom_facebook_share_model_ShareOpenGraphContent_ == null)
					cb_validate_Lcom_facebook_share_model_ShareOpenGraphContent_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_V) n_Validate_Lcom_facebook_share_model_ShareOpenGraphContent_);
				return cb_validate_Lcom_facebook_share_model_ShareOpenGraphContent_;
			}

			/// <summary>
			/// Native entry for the ShareOpenGraphContent overload.
			/// </summary>
			static void n_Validate_Lcom_facebook_share_model_ShareOpenGraphContent_ (IntPtr jnienv, IntPtr native__this, IntPtr native_openGraphContent)
			{
				global::Com.Facebook.Share.Internal.ShareContentValidation.Validator __this = global::Java.Lang.Object.GetObject<global::Com.Facebook.Share.Internal.ShareContentValidation.Validator> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
				global::Com.Facebook.Share.Model.ShareOpenGraphContent openGraphContent = global::Java.Lang.Object.GetObject<global::Com.Facebook.Share.Model.ShareOpenGraphContent> (native_openGraphContent, JniHandleOwnership.DoNotTransfer);
				__this.Validate (openGraphContent);
			}

			// Metadata.xml XPath method reference: path="/api/package[@name='com.facebook.share.internal']/class[@name='ShareContentValidation.Validator']/method[@name='validate' and count(parameter)=1 and parameter[1][@type='com.facebook.share.model.ShareOpenGraphContent']]"
			[global::Android.Runtime.Register ("validate", "(Lcom/facebook/share/model/ShareOpenGraphContent;)V", "GetValidate_Lcom_facebook_share_model_ShareOpenGraphContent_Handler")]
			public virtual unsafe void Validate (global::Com.Facebook.Share.Model.ShareOpenGraphContent openGraphContent)
			{
				// Key for validate with one ShareOpenGraphContent parameter.
				const string __id = "validate.(Lcom/facebook/share/model/ShareOpenGraphContent;)V";
				try {
					JniArgumentValue* __args = stackalloc JniArgumentValue [1];
					__args [0] = new JniArgumentValue ((openGraphContent == null) ? IntPtr.Zero : ((global::Java.Lang.Object) openGraphContent).Handle);
					_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
				} finally {
					global::System.GC.KeepAlive (openGraphContent);
				}
			}

			/// <summary>
			/// Delegate cache for the object overload.
			/// </summary>
			static Delegate cb_validate_Lcom_facebook_share_model_ShareOpenGraphObject_;

			static Delegate GetValidate_Lcom_facebook_share_model_ShareOpenGraphObject_Handler ()
			{
				// Wraps the object handler on the first call and returns the cached delegate
				// afterwards.
				if (cb_validate_Lcom_facebook_share_model_ShareOpenGraphObject_ == null)
					cb_validate_Lcom_facebook_share_model_ShareOpenGraphObject_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_V) n_Validate_Lcom_facebook_share_model_ShareOpenGraphObject_);
				return cb_validate_Lcom_facebook_share_model_ShareOpenGraphObject_;
			}

			/// <summary>
			/// Native entry for the object overload; the receiver's peer is looked up, not created
			/// anew.
			/// </summary>
			static void n_Validate_Lcom_facebook_share_model_ShareOpenGraphObject_ (IntPtr jnienv, IntPtr native__this, IntPtr native_openGraphObject)
			{
				global::Com.Facebook.Share.Internal.ShareContentValidation.Validator __this = global::Java.Lang.Object.GetObject<global::Com.Facebook.Share.Internal.ShareContentValidation.Validator> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
				global::Com.Facebook.Share.Model.ShareOpenGraphObject openGraphObject = global::Java.Lang.Object.GetObject<global::Com.Facebook.Share.Model.ShareOpenGraphObject> (native_openGraphObject, JniHandleOwnership.DoNotTransfer);
				__this.Validate (openGraphObject);
			}

			// Metadata.xml XPath method reference: path="/api/package[@name='com.facebook.share.internal']/class[@name='ShareContentValidation.Validator']/method[@name='validate' and count(parameter)=1 and parameter[1][@type='com.facebook.share.model.ShareOpenGraphObject']]"
			[global::Android.Runtime.Register ("validate", "(Lcom/facebook/share/model/ShareOpenGraphObject;)V", "GetValidate_Lcom_facebook_share_model_ShareOpenGraphObject_Handler")]
			public virtual unsafe void Validate (global::Com.Facebook.Share.Model.ShareOpenGraphObject openGraphObject)
			{
				// Key for validate with one ShareOpenGraphObject parameter.
				const string __id = "validate.(Lcom/facebook/share/model/ShareOpenGraphObject;)V";
				try {
					JniArgumentValue* __args = stackalloc JniArgumentValue [1];
					__args [0] = new JniArgumentValue ((openGraphObject == null) ? IntPtr.Zero : ((global::Java.Lang.Object) openGraphObject).Handle);
					_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
				} finally {
					global::System.GC.KeepAlive (openGraphObject);
				}
			}

			/// <summary>
			/// Delegate cache for the only two-argument overload, which also takes a boolean.
			/// </summary>
			static Delegate cb_validate_Lcom_facebook_share_model_ShareOpenGraphValueContainer_Z;

			static Delegate GetValidate_Lcom_facebook_share_model_ShareOpenGraphValueContainer_ZHandler ()
			{
				// This cast uses a different delegate type from the others because the handler
				// takes an extra bool after the object reference.
				if (cb_validate_Lcom_facebook_share_model_ShareOpenGraphValueContainer_Z == null)
					cb_validate_Lcom_facebook_share_model_ShareOpenGraphValueContainer_Z = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPLZ_V) n_Validate_Lcom_facebook_share_model_ShareOpenGraphValueContainer_Z);
				return cb_validate_Lcom_facebook_share_model_ShareOpenGraphValueContainer_Z;
			}

			/// <summary>
			/// The Java boolean arrives already converted to a managed bool; only the container
			/// needs wrapping.
			/// </summary>
			static void n_Validate_Lcom_facebook_share_model_ShareOpenGraphValueContainer_Z (IntPtr jnienv, IntPtr native__this, IntPtr native_openGraphValueContainer, bool requireNamespace)
			{
				global::Com.Facebook.Share.Internal.ShareContentValidation.Validator __this = global::Java.Lang.Object.GetObject<global::Com.Facebook.Share.Internal.ShareContentValidation.Validator> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
				global::Com.Facebook.Share.Model.ShareOpenGraphValueContainer openGraphValueContainer = global::Java.Lang.Object.GetObject<global::Com.Facebook.Share.Model.ShareOpenGraphValueContainer> (native_openGraphValueContainer, JniHandleOwnership.DoNotTransfer);
				// Both arguments pass straight to the override, keeping the Java-supplied
				// requireNamespace value.
				__this.Validate (openGraphValueContainer, requireNamespace);
			}

			// Metadata.xml XPath method reference: path="/api/package[@name='com.facebook.share.internal']/class[@name='ShareContentValidation.Validator']/method[@name='validate' and count(parameter)=2 and parameter[1][@type='com.facebook.share.model.ShareOpenGraphValueContainer'] and parameter[2][@type='boolean']]"
			[global::Android.Runtime.Register ("validate", "(Lcom/facebook/share/model/ShareOpenGraphValueContainer;Z)V", "GetValidate_Lcom_facebook_share_model_ShareOpenGraphValueContainer_ZHandler")]
			public virtual unsafe void Validate (global::Com.Facebook.Share.Model.ShareOpenGraphValueContainer openGraphValueContainer, bool requireNamespace)
			{
				// The descriptor ends the parameter list with Z, the JNI code for boolean, after
				// the container type.
				const string __id = "validate.(Lcom/facebook/share/model/ShareOpenGraphValueContainer;Z)V";
				try {
					JniArgumentValue* __args = stackalloc JniArgumentValue [2];
					__args [0] = new JniArgumentValue ((openGraphValueContainer == null) ? IntPtr.Zero : ((global::Java.Lang.Object) openGraphValueContainer).Handle);
					// The bool goes by value into the second slot; no reference or keep-alive is
					// needed for it.
					__args [1] = new JniArgumentValue (requireNamespace);
					_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
				} finally {
					// Only the container needs keeping alive, because the bool holds no handle.
					global::System.GC.KeepAlive (openGraphValueContainer);
				}
			}

			// Metadata.xml XPath method reference: path="/api/package[@name='com.facebook.share.internal']/class[@name='ShareContentValidation.Validator']/method[@name='isOpenGraphContent' and count(parameter)=0]"
			public unsafe bool IsOpenGraphContent {
				// No connector method is named and no callback delegate exists for this property,
				// so a managed subclass cannot override it for Java callers.
				[global::Android.Runtime.Register ("isOpenGraphContent", "()Z", "")]
				get {
					// Key for isOpenGraphContent, taking no arguments and returning a JNI boolean.
					const string __id = "isOpenGraphContent.()Z";
					// Calls the Java implementation declared on this class directly, without
					// virtual dispatch, and passes null because there are no arguments.
					return _members.InstanceMethods.InvokeNonvirtualBooleanMethod (__id, this, null);
				}
			}

			/// <summary>
			/// Delegate cache for the photo overload.
			/// </summary>
			static Delegate cb_validate_Lcom_facebook_share_model_SharePhoto_;

			static Delegate GetValidate_Lcom_facebook_share_model_SharePhoto_Handler ()
			{
				// The photo handler is wrapped once; later registrations reuse it.
				if (cb_validate_Lcom_facebook_share_model_SharePhoto_ == null)
					cb_validate_Lcom_facebook_share_model_SharePhoto_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_V) n_Validate_Lcom_facebook_share_model_SharePhoto_);
				return cb_validate_Lcom_facebook_share_model_SharePhoto_;
			}

			/// <summary>
			/// Native entry for the photo overload.
			/// </summary>
			static void n_Validate_Lcom_facebook_share_model_SharePhoto_ (IntPtr jnienv, IntPtr native__this, IntPtr native_photo)
			{
				global::Com.Facebook.Share.Internal.ShareContentValidation.Validator __this = global::Java.Lang.Object.GetObject<global::Com.Facebook.Share.Internal.ShareContentValidation.Validator> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
				global::Com.Facebook.Share.Model.SharePhoto photo = global::Java.Lang.Object.GetObject<global::Com.Facebook.Share.Model.SharePhoto> (native_photo, JniHandleOwnership.DoNotTransfer);
				__this.Validate (photo);
			}

			// Metadata.xml XPath method reference: path="/api/package[@name='com.facebook.share.internal']/class[@name='ShareContentValidation.Validator']/method[@name='validate' and count(parameter)=1 and parameter[1][@type='com.facebook.share.model.SharePhoto']]"
			[global::Android.Runtime.Register ("validate", "(Lcom/facebook/share/model/SharePhoto;)V", "GetValidate_Lcom_facebook_share_model_SharePhoto_Handler")]
			public virtual unsafe void Validate (global::Com.Facebook.Share.Model.SharePhoto photo)
			{
				// Key for validate with one SharePhoto parameter.
				const string __id = "validate.(Lcom/facebook/share/model/SharePhoto;)V";
				try {
					JniArgumentValue* __args = stackalloc JniArgumentValue [1];
					__args [0] = new JniArgumentValue ((photo == null) ? IntPtr.Zero : ((global::Java.Lang.Object) photo).Handle);
					_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
				} finally {
					global::System.GC.KeepAlive (photo);
				}
			}

			/// <summary>
			/// Delegate cache for the photo-content overload, kept apart from the single-photo
			/// cache.
			/// </summary>
			static Delegate cb_validate_Lcom_facebook_share_model_SharePhotoContent_;

			static Delegate GetValidate_Lcom_facebook_share_model_SharePhotoContent_Handler ()
			{
				// Lazily creates the photo-content delegate.
				if (cb_validate_Lcom_facebook_share_model_SharePhotoContent_ == null)
					cb_validate_Lcom_facebook_share_model_SharePhotoContent_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_V) n_Validate_Lcom_facebook_share_model_SharePhotoContent_);
				return cb_validate_Lcom_facebook_share_model_SharePhotoContent_;
			}

			/// <summary>
			/// Native entry for the photo-content overload.
			/// </summary>
			static void n_Validate_Lcom_facebook_share_model_SharePhotoContent_ (IntPtr jnienv, IntPtr native__this, IntPtr native_photoContent)
			{
				global::Com.Facebook.Share.Internal.ShareContentValidation.Validator __this = global::Java.Lang.Object.GetObject<global::Com.Facebook.Share.Internal.ShareContentValidation.Validator> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
				global::Com.Facebook.Share.Model.SharePhotoContent photoContent = global::Java.Lang.Object.GetObject<global::Com.Facebook.Share.Model.SharePhotoContent> (native_photoContent, JniHandleOwnership.DoNotTransfer);
				__this.Validate (photoContent);
			}

			// Metadata.xml XPath method reference: path="/api/package[@name='com.facebook.share.internal']/class[@name='ShareContentValidation.Validator']/method[@name='validate' and count(parameter)=1 and parameter[1][@type='com.facebook.share.model.SharePhotoContent']]"
			[global::Android.Runtime.Register ("validate", "(Lcom/facebook/share/model/SharePhotoContent;)V", "GetValidate_Lcom_facebook_share_model_SharePhotoContent_Handler")]
			public virtual unsafe void Validate (global::Com.Facebook.Share.Model.SharePhotoContent photoContent)
			{
				// Key for validate with one SharePhotoContent parameter.
				const string __id = "validate.(Lcom/facebook/share/model/SharePhotoContent;)V";
				try {
					JniArgumentValue* __args = stackalloc JniArgumentValue [1];
					__args [0] = new JniArgumentValue ((photoContent == null) ? IntPtr.Zero : ((global::Java.Lang.Object) photoContent).Handle);
					_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
				} finally {
					global::System.GC.KeepAlive (photoContent);
				}
			}

			/// <summary>
			/// Delegate cache for the story-content overload.
			/// </summary>
			static Delegate cb_validate_Lcom_facebook_share_model_ShareStoryContent_;

			static Delegate GetValidate_Lcom_facebook_share_model_ShareStoryContent_Handler ()
			{
				// Lazily creates the story-content delegate.
				if (cb_validate_Lcom_facebook_share_model_ShareStoryContent_ == null)
					cb_validate_Lcom_facebook_share_model_ShareStoryContent_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_V) n_Validate_Lcom_facebook_share_model_ShareStoryContent_);
				return cb_validate_Lcom_facebook_share_model_ShareStoryContent_;
			}

			/// <summary>
			/// Native entry for the story-content overload.
			/// </summary>
			static void n_Validate_Lcom_facebook_share_model_ShareStoryContent_ (IntPtr jnienv, IntPtr native__this, IntPtr native_storyContent)
			{
				global::Com.Facebook.Share.Internal.ShareContentValidation.Validator __this = global::Java.Lang.Object.GetObject<global::Com.Facebook.Share.Internal.ShareContentValidation.Validator> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
				global::Com.Facebook.Share.Model.ShareStoryContent storyContent = global::Java.Lang.Object.GetObject<global::Com.Facebook.Share.Model.ShareStoryContent> (native_storyContent, JniHandleOwnership.DoNotTransfer);
				__this.Validate (storyContent);
			}

			// Metadata.xml XPath method reference: path="/api/package[@name='com.facebook.share.internal']/class[@name='ShareContentValidation.Validator']/method[@name='validate' and count(parameter)=1 and parameter[1][@type='com.facebook.share.model.ShareStoryContent']]"
			[global::Android.Runtime.Register ("validate", "(Lcom/facebook/share/model/ShareStoryContent;)V", "GetValidate_Lcom_facebook_share_model_ShareStoryContent_Handler")]
			public virtual unsafe void Validate (global::Com.Facebook.Share.Model.ShareStoryContent storyContent)
			{
				// Key for validate with one ShareStoryContent parameter.
				const string __id = "validate.(Lcom/facebook/share/model/ShareStoryContent;)V";
				try {
					JniArgumentValue* __args = stackalloc JniArgumentValue [1];
					__args [0] = new JniArgumentValue ((storyContent == null) ? IntPtr.Zero : ((global::Java.Lang.Object) storyContent).Handle);
					_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
				} finally {
					global::System.GC.KeepAlive (storyContent);
				}
			}

			/// <summary>
			/// Delegate cache for the video overload.
			/// </summary>
			static Delegate cb_validate_Lcom_facebook_share_model_ShareVideo_;

			static Delegate GetValidate_Lcom_facebook_share_model_ShareVideo_Handler ()
			{
				// Lazily creates the video delegate.
				if (cb_validate_Lcom_facebook_share_model_ShareVideo_ == null)
					cb_validate_Lcom_facebook_share_model_ShareVideo_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_V) n_Validate_Lcom_facebook_share_model_ShareVideo_);
				return cb_validate_Lcom_facebook_share_model_ShareVideo_;
			}

			/// <summary>
			/// Native entry for the video overload.
			/// </summary>
			static void n_Validate_Lcom_facebook_share_model_ShareVideo_ (IntPtr jnienv, IntPtr native__this, IntPtr native_video)
			{
				global::Com.Facebook.Share.Internal.ShareContentValidation.Validator __this = global::Java.Lang.Object.GetObject<global::Com.Facebook.Share.Internal.ShareContentValidation.Validator> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
				global::Com.Facebook.Share.Model.ShareVideo video = global::Java.Lang.Object.GetObject<global::Com.Facebook.Share.Model.ShareVideo> (native_video, JniHandleOwnership.DoNotTransfer);
				__this.Validate (video);
			}

			// Metadata.xml XPath method reference: path="/api/package[@name='com.facebook.share.internal']/class[@name='ShareContentValidation.Validator']/method[@name='validate' and count(parameter)=1 and parameter[1][@type='com.facebook.share.model.ShareVideo']]"
			[global::Android.Runtime.Register ("validate", "(Lcom/facebook/share/model/ShareVideo;)V", "GetValidate_Lcom_facebook_share_model_ShareVideo_Handler")]
			public virtual unsafe void Validate (global::Com.Facebook.Share.Model.ShareVideo video)
			{
				// Key for validate with one ShareVideo parameter.
				const string __id = "validate.(Lcom/facebook/share/model/ShareVideo;)V";
				try {
					JniArgumentValue* __args = stackalloc JniArgumentValue [1];
					__args [0] = new JniArgumentValue ((video == null) ? IntPtr.Zero : ((global::Java.Lang.Object) video).Handle);
					_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
				} finally {
					global::System.GC.KeepAlive (video);
				}
			}

			/// <summary>
			/// Delegate cache for the video-content overload, the last of the Validate callbacks.
			/// </summary>
			static Delegate cb_validate_Lcom_facebook_share_model_ShareVideoContent_;

			static Delegate GetValidate_Lcom_facebook_share_model_ShareVideoContent_Handler ()
			{
				// Lazily creates the video-content delegate.
				if (cb_validate_Lcom_facebook_share_model_ShareVideoContent_ == null)
					cb_validate_Lcom_facebook_share_model_ShareVideoContent_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_V) n_Validate_Lcom_facebook_share_model_ShareVideoContent_);
				return cb_validate_Lcom_facebook_share_model_ShareVideoContent_;
			}

			/// <summary>
			/// Native entry for the video-content overload.
			/// </summary>
			static void n_Validate_Lcom_facebook_share_model_ShareVideoContent_ (IntPtr jnienv, IntPtr native__this, IntPtr native_videoContent)
			{
				global::Com.Facebook.Share.Internal.ShareContentValidation.Validator __this = global::Java.Lang.Object.GetObject<global::Com.Facebook.Share.Internal.ShareContentValidation.Validator> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
				global::Com.Facebook.Share.Model.ShareVideoContent videoContent = global::Java.Lang.Object.GetObject<global::Com.Facebook.Share.Model.ShareVideoContent> (native_videoContent, JniHandleOwnership.DoNotTransfer);
				__this.Validate (videoContent);
			}

			// Metadata.xml XPath method reference: path="/api/package[@name='com.facebook.share.internal']/class[@name='ShareContentValidation.Validator']/method[@name='validate' and count(parameter)=1 and parameter[1][@type='com.facebook.share.model.ShareVideoContent']]"
			[global::Android.Runtime.Register ("validate", "(Lcom/facebook/share/model/ShareVideoContent;)V", "GetValidate_Lcom_facebook_share_model_ShareVideoContent_Handler")]
			public virtual unsafe void Validate (global::Com.Facebook.Share.Model.ShareVideoContent videoContent)
			{
				// Key for validate with one ShareVideoContent parameter.
				const string __id = "validate.(Lcom/facebook/share/model/ShareVideoContent;)V";
				try {
					JniArgumentValue* __args = stackalloc JniArgumentValue [1];
					__args [0] = new JniArgumentValue ((videoContent == null) ? IntPtr.Zero : ((global::Java.Lang.Object) videoContent).Handle);
					// Goes to the Java implementation for this instance, as the other Validate
					// overloads do.
					_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
				} finally {
					// Keeps videoContent reachable until Java has returned, including when it
					// throws.
					global::System.GC.KeepAlive (videoContent);
				}
			}

		}
	}
}
