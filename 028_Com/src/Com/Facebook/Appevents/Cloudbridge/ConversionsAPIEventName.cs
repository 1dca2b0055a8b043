/*
 * Binds a second Java enum, this one of event name constants, for .NET use over JNI. It has the
 * same structure as ConversionsAPICustomEventField but its own Java class and member table. Each
 * of the fourteen static properties fetches one Java static field by name and signature and
 * returns a managed peer for it. RawValue reads an instance's Java string, ValueOf turns a string
 * back into a constant through Java, and Values lists every constant. All calls pass through
 * _members, declared at the end.
 */
using System;

namespace Com.Facebook.Appevents.Cloudbridge
{

    /// <summary>
    /// <para>Restricted internal event name</para>
    /// </summary>
    /// <java-name>com/facebook/appevents/cloudbridge/ConversionsAPIEventName</java-name>
    [global::Android.Runtime.Register("com/facebook/appevents/cloudbridge/ConversionsAPIEventName", DoNotGenerateAcw = true)]
    public sealed partial class ConversionsAPIEventName : global::Java.Lang.Enum
    {
        /// <summary>
        /// <para>Achieved Level</para>
        /// </summary>
        [global::Android.Runtime.Register("ACHIEVED_LEVEL")]
        public static global::Com.Facebook.Appevents.Cloudbridge.ConversionsAPIEventName AchievedLevel
        {
            // The value is read from Java on every access. Nothing is stored on the .NET side
            // between reads.
            get
            {
                // The key is the constant name ACHIEVED_LEVEL, a dot, and the JNI signature of
                // this enum class. TransferLocalRef makes GetObject release the local reference
                // after wrapping it. The ! suppresses the nullable warning without checking for
                // null.
                return global::Java.Lang.Object.GetObject<global::Com.Facebook.Appevents.Cloudbridge.ConversionsAPIEventName>(_members.StaticFields.GetObjectValue("ACHIEVED_LEVEL.Lcom/facebook/appevents/cloudbridge/ConversionsAPIEventName;").Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef)!;
            }
        }

        /// <summary>
        /// <para>Activated App</para>
        /// </summary>
        [global::Android.Runtime.Register("ACTIVATED_APP")]
        public static global::Com.Facebook.Appevents.Cloudbridge.ConversionsAPIEventName ActivatedApp
        {
            get
            {
                // Same pattern with ACTIVATED_APP. The key must match the Java field name exactly,
                // and a mismatch shows up only when the getter runs.
                return global::Java.Lang.Object.GetObject<global::Com.Facebook.Appevents.Cloudbridge.ConversionsAPIEventName>(_members.StaticFields.GetObjectValue("ACTIVATED_APP.Lcom/facebook/appevents/cloudbridge/ConversionsAPIEventName;").Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef)!;
            }
        }

        /// <summary>
        /// <para>Added Payment Info</para>
        /// </summary>
        [global::Android.Runtime.Register("ADDED_PAYMENT_INFO")]
        public static global::Com.Facebook.Appevents.Cloudbridge.ConversionsAPIEventName AddedPaymentInfo
        {
            get
            {
                // The signature after the dot names this class, not
                // ConversionsAPICustomEventField. Copying a getter between the two files requires
                // changing both the generic argument and the key.
                return global::Java.Lang.Object.GetObject<global::Com.Facebook.Appevents.Cloudbridge.ConversionsAPIEventName>(_members.StaticFields.GetObjectValue("ADDED_PAYMENT_INFO.Lcom/facebook/appevents/cloudbridge/ConversionsAPIEventName;").Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef)!;
            }
        }

        /// <summary>
        /// <para>Added To Cart</para>
        /// </summary>
        [global::Android.Runtime.Register("ADDED_TO_CART")]
        public static global::Com.Facebook.Appevents.Cloudbridge.ConversionsAPIEventName AddedToCart
        {
            get
            {
                return global::Java.Lang.Object.GetObject<global::Com.Facebook.Appevents.Cloudbridge.ConversionsAPIEventName>(_members.StaticFields.GetObjectValue("ADDED_TO_CART.Lcom/facebook/appevents/cloudbridge/ConversionsAPIEventName;").Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef)!;
            }
        }

        /// <summary>
        /// <para>Added To Wishlist</para>
        /// </summary>
        [global::Android.Runtime.Register("ADDED_TO_WISHLIST")]
        public static global::Com.Facebook.Appevents.Cloudbridge.ConversionsAPIEventName AddedToWishlist
        {
            get
            {
                return global::Java.Lang.Object.GetObject<global::Com.Facebook.Appevents.Cloudbridge.ConversionsAPIEventName>(_members.StaticFields.GetObjectValue("ADDED_TO_WISHLIST.Lcom/facebook/appevents/cloudbridge/ConversionsAPIEventName;").Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef)!;
            }
        }

        /// <summary>
        /// <para>Completed Registration</para>
        /// </summary>
        [global::Android.Runtime.Register("COMPLETED_REGISTRATION")]
        public static global::Com.Facebook.Appevents.Cloudbridge.ConversionsAPIEventName CompletedRegistration
        {
            get
            {
                // The key and the Register attribute above both carry the Java constant name.
                // Renaming one without the other leaves a getter that fails at run time.
                return global::Java.Lang.Object.GetObject<global::Com.Facebook.Appevents.Cloudbridge.ConversionsAPIEventName>(_members.StaticFields.GetObjectValue("COMPLETED_REGISTRATION.Lcom/facebook/appevents/cloudbridge/ConversionsAPIEventName;").Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef)!;
            }
        }

        /// <summary>
        /// <para>Completed Tutorial</para>
        /// </summary>
        [global::Android.Runtime.Register("COMPLETED_TUTORIAL")]
        public static global::Com.Facebook.Appevents.Cloudbridge.ConversionsAPIEventName CompletedTutorial
        {
            get
            {
                return global::Java.Lang.Object.GetObject<global::Com.Facebook.Appevents.Cloudbridge.ConversionsAPIEventName>(_members.StaticFields.GetObjectValue("COMPLETED_TUTORIAL.Lcom/facebook/appevents/cloudbridge/ConversionsAPIEventName;").Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef)!;
            }
        }

        /// <summary>
        /// <para>Initiated Checkout</para>
        /// </summary>
        [global::Android.Runtime.Register("INITIATED_CHECKOUT")]
        public static global::Com.Facebook.Appevents.Cloudbridge.ConversionsAPIEventName InitiatedCheckout
        {
            get
            {
                return global::Java.Lang.Object.GetObject<global::Com.Facebook.Appevents.Cloudbridge.ConversionsAPIEventName>(_members.StaticFields.GetObjectValue("INITIATED_CHECKOUT.Lcom/facebook/appevents/cloudbridge/ConversionsAPIEventName;").Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef)!;
            }
        }

        /// <summary>
        /// <para>Purchased</para>
        /// </summary>
        [global::Android.Runtime.Register("PURCHASED")]
        public static global::Com.Facebook.Appevents.Cloudbridge.ConversionsAPIEventName Purchased
        {
            get
            {
                // Compare values returned here with Equals on the peers; RawValue needs a further
                // Java call for each comparison.
                return global::Java.Lang.Object.GetObject<global::Com.Facebook.Appevents.Cloudbridge.ConversionsAPIEventName>(_members.StaticFields.GetObjectValue("PURCHASED.Lcom/facebook/appevents/cloudbridge/ConversionsAPIEventName;").Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef)!;
            }
        }

        /// <summary>
        /// <para>Rated</para>
        /// </summary>
        [global::Android.Runtime.Register("RATED")]
        public static global::Com.Facebook.Appevents.Cloudbridge.ConversionsAPIEventName Rated
        {
            get
            {
                return global::Java.Lang.Object.GetObject<global::Com.Facebook.Appevents.Cloudbridge.ConversionsAPIEventName>(_members.StaticFields.GetObjectValue("RATED.Lcom/facebook/appevents/cloudbridge/ConversionsAPIEventName;").Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef)!;
            }
        }

        /// <summary>
        /// <para>Searched</para>
        /// </summary>
        [global::Android.Runtime.Register("SEARCHED")]
        public static global::Com.Facebook.Appevents.Cloudbridge.ConversionsAPIEventName Searched
        {
            get
            {
                return global::Java.Lang.Object.GetObject<global::Com.Facebook.Appevents.Cloudbridge.ConversionsAPIEventName>(_members.StaticFields.GetObjectValue("SEARCHED.Lcom/facebook/appevents/cloudbridge/ConversionsAPIEventName;").Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef)!;
            }
        }

        /// <summary>
        /// <para>Spent Credits</para>
        /// </summary>
        [global::Android.Runtime.Register("SPENT_CREDITS")]
        public static global::Com.Facebook.Appevents.Cloudbridge.ConversionsAPIEventName SpentCredits
        {
            get
            {
                // Only the name before the dot differs among the fourteen getters; the rest of
                // each key is identical.
                return global::Java.Lang.Object.GetObject<global::Com.Facebook.Appevents.Cloudbridge.ConversionsAPIEventName>(_members.StaticFields.GetObjectValue("SPENT_CREDITS.Lcom/facebook/appevents/cloudbridge/ConversionsAPIEventName;").Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef)!;
            }
        }

        /// <summary>
        /// <para>Unlocked Achievement</para>
        /// </summary>
        [global::Android.Runtime.Register("UNLOCKED_ACHIEVEMENT")]
        public static global::Com.Facebook.Appevents.Cloudbridge.ConversionsAPIEventName UnlockedAchievement
        {
            get
            {
                return global::Java.Lang.Object.GetObject<global::Com.Facebook.Appevents.Cloudbridge.ConversionsAPIEventName>(_members.StaticFields.GetObjectValue("UNLOCKED_ACHIEVEMENT.Lcom/facebook/appevents/cloudbridge/ConversionsAPIEventName;").Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef)!;
            }
        }

        /// <summary>
        /// <para>Viewed Content</para>
        /// </summary>
        [global::Android.Runtime.Register("VIEWED_CONTENT")]
        public static global::Com.Facebook.Appevents.Cloudbridge.ConversionsAPIEventName ViewedContent
        {
            get
            {
                // Last constant. A Java constant without a matching property is still returned by
                // Values and can be looked up through ValueOf.
                return global::Java.Lang.Object.GetObject<global::Com.Facebook.Appevents.Cloudbridge.ConversionsAPIEventName>(_members.StaticFields.GetObjectValue("VIEWED_CONTENT.Lcom/facebook/appevents/cloudbridge/ConversionsAPIEventName;").Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef)!;
            }
        }

        /// <summary>
        /// JNI handle of the Java class from the peer type in _members. The new modifier hides an
        /// inherited member with the same name.
        /// </summary>
        internal static new IntPtr class_ref { get { return _members.JniPeerType.PeerReference.Handle; } }

        [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Trimming", "IL2026:Members annotated with 'RequiresUnreferencedCodeAttribute' require dynamic access otherwise can break functionality when trimming application code", Justification = "Trimming doesn't affect types generated by generator.")]
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public override global::Java.Interop.JniPeerMembers JniPeerMembers
        {
            // Hands the base class this type's table, so lookups made there resolve against this
            // Java class.
            get { return _members; }
        }

        /// <summary>
        /// ThresholdClass and ThresholdType both read _members. Because the class is sealed, they
        /// always describe this exact Java class and managed type.
        /// </summary>
        [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Trimming", "IL2026:Members annotated with 'RequiresUnreferencedCodeAttribute' require dynamic access otherwise can break functionality when trimming application code", Justification = "Trimming doesn't affect types generated by generator.")]
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        protected override IntPtr ThresholdClass { get { return _members.JniPeerType.PeerReference.Handle; } }

        [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Trimming", "IL2026:Members annotated with 'RequiresUnreferencedCodeAttribute' require dynamic access otherwise can break functionality when trimming application code", Justification = "Trimming doesn't affect types generated by generator.")]
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        protected override global::System.Type? ThresholdType { get { return _members.ManagedPeerType; } }

        /// <summary>
        /// Wraps an existing Java reference, with transfer stating how ownership of that reference
        /// is handled. It is internal, so callers outside the assembly obtain instances only
        /// through the static members.
        /// </summary>
        internal ConversionsAPIEventName(IntPtr javaReference, global::Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// <para>Gets the raw value of the enum for this value.</para>
        /// </summary>
        /// <java-name>getRawValue</java-name>
        public unsafe string? RawValue
        {
            [global::Android.Runtime.Register("getRawValue", "()Ljava/lang/String;", "")]
            get
            {
                // The method key is getRawValue followed by a signature with no parameters and a
                // java.lang.String result.
                const string __id = "getRawValue.()Ljava/lang/String;";
                // Invoked nonvirtually on this object's Java peer with no arguments.
                var __rm = _members.InstanceMethods.InvokeNonvirtualObjectMethod(__id, this, null);
                // Converts the returned Java string to a .NET string and frees the local
                // reference. A null result maps to null.
                return global::Android.Runtime.JNIEnv.GetString(__rm.Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef);
            }
        }

        /// <summary>
        /// <para>Retrieves a restricted Event value for a raw value</para>
        /// </summary>
        /// <java-name>valueOf</java-name>
        [global::Android.Runtime.Register("valueOf", "(Ljava/lang/String;)Lcom/facebook/appevents/cloudbridge/ConversionsAPIEventName;", "")]
        public static unsafe global::Com.Facebook.Appevents.Cloudbridge.ConversionsAPIEventName? ValueOf(string value)
        {
            // A Java copy of value is created here as a local reference. This method owns it until
            // the finally block deletes it.
            IntPtr native_value = global::Android.Runtime.JNIEnv.NewString(value);
            const string __id = "valueOf.(Ljava/lang/String;)Lcom/facebook/appevents/cloudbridge/ConversionsAPIEventName;";
            try
            {
                // Stack storage for the single argument, valid for the rest of the method and
                // therefore through the call below.
                var __args = stackalloc global::Java.Interop.JniArgumentValue[1];
                __args[0] = new global::Java.Interop.JniArgumentValue(native_value);
                // Calls the static Java valueOf. A Java exception propagates to the caller after
                // the finally block frees the string.
                var __rm = _members.StaticMethods.InvokeObjectMethod(__id, __args);
                // Wraps the result as a peer of this type and releases the local handle. A null
                // result returns null.
                return global::Java.Lang.Object.GetObject<global::Com.Facebook.Appevents.Cloudbridge.ConversionsAPIEventName>(__rm.Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef);
            }
            finally
            {
                // Runs on every exit path, so each call creates and deletes exactly one Java
                // string.
                global::Android.Runtime.JNIEnv.DeleteLocalRef(native_value);
            }
        }

        /// <summary>
        /// <para>Returns an array containing the constants of this enum type, in the order they are declared.</para><para>This method may be used to iterate over the constants as follows: <code>for (Parameter c : Parameter.values()) System.out.println(c);</code></para>
        /// </summary>
        /// <returns>
        /// <para>an array containing the constants of this enum type, in the order they're declared</para>
        /// </returns>
        /// <java-name>values</java-name>
        [global::Android.Runtime.Register("values", "()[Lcom/facebook/appevents/cloudbridge/ConversionsAPIEventName;", "")]
        public static unsafe global::Com.Facebook.Appevents.Cloudbridge.ConversionsAPIEventName[] Values()
        {
            // The signature has no parameters; the leading [ in the return part marks an array of
            // this enum class.
            const string __id = "values.()[Lcom/facebook/appevents/cloudbridge/ConversionsAPIEventName;";
            try
            {
                // Passes no argument list because values() takes none.
                var __rm = _members.StaticMethods.InvokeObjectMethod(__id, null);
                // GetArray creates one managed wrapper per Java element of the given element type
                // and releases the array reference. The cast turns the general array it returns
                // into the typed one.
                return (global::Com.Facebook.Appevents.Cloudbridge.ConversionsAPIEventName[]) global::Android.Runtime.JNIEnv.GetArray(__rm.Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef, typeof(global::Com.Facebook.Appevents.Cloudbridge.ConversionsAPIEventName));
            }
            finally
            {
            }
        }

        /// <summary>
        /// The member table shared by every property and method of this class, binding the Java
        /// class name to the managed type. As the only static field, the type initializer sets it
        /// before any static member runs.
        /// </summary>
        static readonly global::Java.Interop.JniPeerMembers _members = new global::Android.Runtime.XAPeerMembers("com/facebook/appevents/cloudbridge/ConversionsAPIEventName", typeof(ConversionsAPIEventName));
    }
}
