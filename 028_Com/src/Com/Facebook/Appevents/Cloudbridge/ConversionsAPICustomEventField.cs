/*
 * Exposes a Java enum of event field constants to .NET code through JNI. Each static property
 * reads one static field of the Java class by its name and type signature, then wraps the returned
 * reference in a managed peer. RawValue, ValueOf and Values forward to the Java methods of those
 * names. Every member goes through the single _members table, which binds the Java class name to
 * this managed type. The shown code keeps no managed copies of the constants, so each read crosses
 * into Java.
 */
using System;

namespace Com.Facebook.Appevents.Cloudbridge
{

    /// <summary>
    /// <para>Restricted internal event field names</para>
    /// </summary>
    /// <java-name>com/facebook/appevents/cloudbridge/ConversionsAPICustomEventField</java-name>
    [global::Android.Runtime.Register("com/facebook/appevents/cloudbridge/ConversionsAPICustomEventField", DoNotGenerateAcw = true)]
    public sealed partial class ConversionsAPICustomEventField : global::Java.Lang.Enum
    {
        /// <summary>
        /// <para>Type of AD</para>
        /// </summary>
        [global::Android.Runtime.Register("AD_TYPE")]
        public static global::Com.Facebook.Appevents.Cloudbridge.ConversionsAPICustomEventField AdType
        {
            // No backing .NET field exists, so the value is fetched from the Java static field on
            // every access.
            get
            {
                // The lookup key is the Java constant name, a dot, then the JNI signature of the
                // field's type: L, the slash-separated class name, and a semicolon. GetObjectValue
                // yields a local JNI reference, and TransferLocalRef hands it to GetObject, which
                // releases it once the managed peer is obtained, so the caller has nothing to
                // free. The trailing ! only silences the nullable warning and performs no null
                // check.
                return global::Java.Lang.Object.GetObject<global::Com.Facebook.Appevents.Cloudbridge.ConversionsAPICustomEventField>(_members.StaticFields.GetObjectValue("AD_TYPE.Lcom/facebook/appevents/cloudbridge/ConversionsAPICustomEventField;").Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef)!;
            }
        }

        /// <summary>
        /// <para>Contents</para>
        /// </summary>
        [global::Android.Runtime.Register("CONTENTS")]
        public static global::Com.Facebook.Appevents.Cloudbridge.ConversionsAPICustomEventField Contents
        {
            // Built like AdType; only the constant name in the key and the Register attribute
            // differ.
            get
            {
                // The key must match the Java field name CONTENTS exactly. A mismatch compiles
                // without error and only fails when the getter runs.
                return global::Java.Lang.Object.GetObject<global::Com.Facebook.Appevents.Cloudbridge.ConversionsAPICustomEventField>(_members.StaticFields.GetObjectValue("CONTENTS.Lcom/facebook/appevents/cloudbridge/ConversionsAPICustomEventField;").Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef)!;
            }
        }

        /// <summary>
        /// <para>Id of content</para>
        /// </summary>
        [global::Android.Runtime.Register("CONTENT_IDS")]
        public static global::Com.Facebook.Appevents.Cloudbridge.ConversionsAPICustomEventField ContentIds
        {
            get
            {
                // Case matters in the key. CONTENT_IDS here and the Register attribute above must
                // both equal the Java constant name.
                return global::Java.Lang.Object.GetObject<global::Com.Facebook.Appevents.Cloudbridge.ConversionsAPICustomEventField>(_members.StaticFields.GetObjectValue("CONTENT_IDS.Lcom/facebook/appevents/cloudbridge/ConversionsAPICustomEventField;").Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef)!;
            }
        }

        /// <summary>
        /// <para>Type of content</para>
        /// </summary>
        [global::Android.Runtime.Register("CONTENT_TYPE")]
        public static global::Com.Facebook.Appevents.Cloudbridge.ConversionsAPICustomEventField ContentType
        {
            get
            {
                // Across all seventeen getters, only the part before the dot changes. The type
                // signature after it is identical, because every constant has this enum's own
                // type.
                return global::Java.Lang.Object.GetObject<global::Com.Facebook.Appevents.Cloudbridge.ConversionsAPICustomEventField>(_members.StaticFields.GetObjectValue("CONTENT_TYPE.Lcom/facebook/appevents/cloudbridge/ConversionsAPICustomEventField;").Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef)!;
            }
        }

        /// <summary>
        /// <para>Currency type</para>
        /// </summary>
        [global::Android.Runtime.Register("CURRENCY")]
        public static global::Com.Facebook.Appevents.Cloudbridge.ConversionsAPICustomEventField Currency
        {
            get
            {
                // Every read returns a peer for the same Java constant, so compare values of this
                // type with Equals on the peers rather than by reading RawValue.
                return global::Java.Lang.Object.GetObject<global::Com.Facebook.Appevents.Cloudbridge.ConversionsAPICustomEventField>(_members.StaticFields.GetObjectValue("CURRENCY.Lcom/facebook/appevents/cloudbridge/ConversionsAPICustomEventField;").Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef)!;
            }
        }

        /// <summary>
        /// <para>Description of event</para>
        /// </summary>
        [global::Android.Runtime.Register("DESCRIPTION")]
        public static global::Com.Facebook.Appevents.Cloudbridge.ConversionsAPICustomEventField Description
        {
            get
            {
                return global::Java.Lang.Object.GetObject<global::Com.Facebook.Appevents.Cloudbridge.ConversionsAPICustomEventField>(_members.StaticFields.GetObjectValue("DESCRIPTION.Lcom/facebook/appevents/cloudbridge/ConversionsAPICustomEventField;").Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef)!;
            }
        }

        /// <summary>
        /// <para>Event Name</para>
        /// </summary>
        [global::Android.Runtime.Register("EVENT_NAME")]
        public static global::Com.Facebook.Appevents.Cloudbridge.ConversionsAPICustomEventField EventName
        {
            get
            {
                // EventName is a field constant of this enum, not a value of
                // ConversionsAPIEventName. The two are separate Java classes, and their peers are
                // not interchangeable.
                return global::Java.Lang.Object.GetObject<global::Com.Facebook.Appevents.Cloudbridge.ConversionsAPICustomEventField>(_members.StaticFields.GetObjectValue("EVENT_NAME.Lcom/facebook/appevents/cloudbridge/ConversionsAPICustomEventField;").Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef)!;
            }
        }

        /// <summary>
        /// <para>Event Time</para>
        /// </summary>
        [global::Android.Runtime.Register("EVENT_TIME")]
        public static global::Com.Facebook.Appevents.Cloudbridge.ConversionsAPICustomEventField EventTime
        {
            get
            {
                return global::Java.Lang.Object.GetObject<global::Com.Facebook.Appevents.Cloudbridge.ConversionsAPICustomEventField>(_members.StaticFields.GetObjectValue("EVENT_TIME.Lcom/facebook/appevents/cloudbridge/ConversionsAPICustomEventField;").Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef)!;
            }
        }

        /// <summary>
        /// <para>Achieved Level</para>
        /// </summary>
        [global::Android.Runtime.Register("LEVEL")]
        public static global::Com.Facebook.Appevents.Cloudbridge.ConversionsAPICustomEventField Level
        {
            get
            {
                // The Java constant here is LEVEL. ConversionsAPIEventName has a separate
                // ACHIEVED_LEVEL constant of its own type.
                return global::Java.Lang.Object.GetObject<global::Com.Facebook.Appevents.Cloudbridge.ConversionsAPICustomEventField>(_members.StaticFields.GetObjectValue("LEVEL.Lcom/facebook/appevents/cloudbridge/ConversionsAPICustomEventField;").Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef)!;
            }
        }

        /// <summary>
        /// <para>Max Rating Value</para>
        /// </summary>
        [global::Android.Runtime.Register("MAX_RATING_VALUE")]
        public static global::Com.Facebook.Appevents.Cloudbridge.ConversionsAPICustomEventField MaxRatingValue
        {
            get
            {
                return global::Java.Lang.Object.GetObject<global::Com.Facebook.Appevents.Cloudbridge.ConversionsAPICustomEventField>(_members.StaticFields.GetObjectValue("MAX_RATING_VALUE.Lcom/facebook/appevents/cloudbridge/ConversionsAPICustomEventField;").Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef)!;
            }
        }

        /// <summary>
        /// <para>Num items</para>
        /// </summary>
        [global::Android.Runtime.Register("NUM_ITEMS")]
        public static global::Com.Facebook.Appevents.Cloudbridge.ConversionsAPICustomEventField NumItems
        {
            get
            {
                return global::Java.Lang.Object.GetObject<global::Com.Facebook.Appevents.Cloudbridge.ConversionsAPICustomEventField>(_members.StaticFields.GetObjectValue("NUM_ITEMS.Lcom/facebook/appevents/cloudbridge/ConversionsAPICustomEventField;").Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef)!;
            }
        }

        /// <summary>
        /// <para>Order Id</para>
        /// </summary>
        [global::Android.Runtime.Register("ORDER_ID")]
        public static global::Com.Facebook.Appevents.Cloudbridge.ConversionsAPICustomEventField OrderId
        {
            get
            {
                return global::Java.Lang.Object.GetObject<global::Com.Facebook.Appevents.Cloudbridge.ConversionsAPICustomEventField>(_members.StaticFields.GetObjectValue("ORDER_ID.Lcom/facebook/appevents/cloudbridge/ConversionsAPICustomEventField;").Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef)!;
            }
        }

        /// <summary>
        /// <para>Payment Info Available</para>
        /// </summary>
        [global::Android.Runtime.Register("PAYMENT_INFO_AVAILABLE")]
        public static global::Com.Facebook.Appevents.Cloudbridge.ConversionsAPICustomEventField PaymentInfoAvailable
        {
            get
            {
                // Declaring the property type as this class makes GetObject produce this wrapper
                // type for the reference it receives.
                return global::Java.Lang.Object.GetObject<global::Com.Facebook.Appevents.Cloudbridge.ConversionsAPICustomEventField>(_members.StaticFields.GetObjectValue("PAYMENT_INFO_AVAILABLE.Lcom/facebook/appevents/cloudbridge/ConversionsAPICustomEventField;").Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef)!;
            }
        }

        /// <summary>
        /// <para>Registration Method</para>
        /// </summary>
        [global::Android.Runtime.Register("REGISTRATION_METHOD")]
        public static global::Com.Facebook.Appevents.Cloudbridge.ConversionsAPICustomEventField RegistrationMethod
        {
            get
            {
                return global::Java.Lang.Object.GetObject<global::Com.Facebook.Appevents.Cloudbridge.ConversionsAPICustomEventField>(_members.StaticFields.GetObjectValue("REGISTRATION_METHOD.Lcom/facebook/appevents/cloudbridge/ConversionsAPICustomEventField;").Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef)!;
            }
        }

        /// <summary>
        /// <para>Search String</para>
        /// </summary>
        [global::Android.Runtime.Register("SEARCH_STRING")]
        public static global::Com.Facebook.Appevents.Cloudbridge.ConversionsAPICustomEventField SearchString
        {
            get
            {
                return global::Java.Lang.Object.GetObject<global::Com.Facebook.Appevents.Cloudbridge.ConversionsAPICustomEventField>(_members.StaticFields.GetObjectValue("SEARCH_STRING.Lcom/facebook/appevents/cloudbridge/ConversionsAPICustomEventField;").Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef)!;
            }
        }

        /// <summary>
        /// <para>Event Success</para>
        /// </summary>
        [global::Android.Runtime.Register("SUCCESS")]
        public static global::Com.Facebook.Appevents.Cloudbridge.ConversionsAPICustomEventField Success
        {
            get
            {
                return global::Java.Lang.Object.GetObject<global::Com.Facebook.Appevents.Cloudbridge.ConversionsAPICustomEventField>(_members.StaticFields.GetObjectValue("SUCCESS.Lcom/facebook/appevents/cloudbridge/ConversionsAPICustomEventField;").Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef)!;
            }
        }

        /// <summary>
        /// <para>Value to Sum</para>
        /// </summary>
        [global::Android.Runtime.Register("VALUE_TO_SUM")]
        public static global::Com.Facebook.Appevents.Cloudbridge.ConversionsAPICustomEventField ValueToSum
        {
            get
            {
                // Last of the constants. A constant added on the Java side gets no property unless
                // one is written with a matching Register name and key. Until then it is reachable
                // only through Values or ValueOf.
                return global::Java.Lang.Object.GetObject<global::Com.Facebook.Appevents.Cloudbridge.ConversionsAPICustomEventField>(_members.StaticFields.GetObjectValue("VALUE_TO_SUM.Lcom/facebook/appevents/cloudbridge/ConversionsAPICustomEventField;").Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef)!;
            }
        }

        /// <summary>
        /// Raw JNI handle of the Java class, taken from the peer type registered in _members. The
        /// new modifier hides an inherited member of the same name.
        /// </summary>
        internal static new IntPtr class_ref { get { return _members.JniPeerType.PeerReference.Handle; } }

        [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Trimming", "IL2026:Members annotated with 'RequiresUnreferencedCodeAttribute' require dynamic access otherwise can break functionality when trimming application code", Justification = "Trimming doesn't affect types generated by generator.")]
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public override global::Java.Interop.JniPeerMembers JniPeerMembers
        {
            // Returns the shared table, so member lookups made through the base class use this
            // type's Java class and managed type.
            get { return _members; }
        }

        /// <summary>
        /// ThresholdClass and ThresholdType both come from _members, so they always name this Java
        /// class and this managed type. The class is sealed, so no managed subtype can report
        /// anything else.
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
        /// Called when an existing Java reference must be wrapped, for example by GetObject in the
        /// getters. The transfer argument says what happens to ownership of that reference. The
        /// constructor is internal, so outside code gets instances only from the static properties,
        /// ValueOf or Values.
        /// </summary>
        internal ConversionsAPICustomEventField(IntPtr javaReference, global::Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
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
                // The key is the Java method name followed by its JNI signature: no parameters,
                // returning java.lang.String.
                const string __id = "getRawValue.()Ljava/lang/String;";
                // Calls the method nonvirtually on this instance's Java object with no arguments.
                // This runs the implementation found on this class.
                var __rm = _members.InstanceMethods.InvokeNonvirtualObjectMethod(__id, this, null);
                // GetString copies the Java string into a .NET string and releases the local
                // reference because of TransferLocalRef. A null Java result gives null, hence the
                // string? type.
                return global::Android.Runtime.JNIEnv.GetString(__rm.Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef);
            }
        }

        /// <summary>
        /// <para>Retrieves a restricted Event value for a raw value</para>
        /// </summary>
        /// <java-name>valueOf</java-name>
        [global::Android.Runtime.Register("valueOf", "(Ljava/lang/String;)Lcom/facebook/appevents/cloudbridge/ConversionsAPICustomEventField;", "")]
        public static unsafe global::Com.Facebook.Appevents.Cloudbridge.ConversionsAPICustomEventField? ValueOf(string value)
        {
            // Creates a Java string holding the contents of value as a local reference. This
            // method owns that reference and frees it in the finally block.
            IntPtr native_value = global::Android.Runtime.JNIEnv.NewString(value);
            const string __id = "valueOf.(Ljava/lang/String;)Lcom/facebook/appevents/cloudbridge/ConversionsAPICustomEventField;";
            try
            {
                // One argument slot is allocated on the stack, which is why the method is marked
                // unsafe. The slot lives until the method returns, well after the Java call that
                // reads it.
                var __args = stackalloc global::Java.Interop.JniArgumentValue[1];
                __args[0] = new global::Java.Interop.JniArgumentValue(native_value);
                // Invokes the static Java valueOf with the string. If Java throws, the exception
                // surfaces on the managed side, and the finally block still runs.
                var __rm = _members.StaticMethods.InvokeObjectMethod(__id, __args);
                // Wraps the returned reference and releases the local handle. A null Java result
                // comes back as null, matching the nullable return type.
                return global::Java.Lang.Object.GetObject<global::Com.Facebook.Appevents.Cloudbridge.ConversionsAPICustomEventField>(__rm.Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef);
            }
            finally
            {
                // Runs whether the call succeeded or threw, so the Java string is deleted once per
                // call.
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
        [global::Android.Runtime.Register("values", "()[Lcom/facebook/appevents/cloudbridge/ConversionsAPICustomEventField;", "")]
        public static unsafe global::Com.Facebook.Appevents.Cloudbridge.ConversionsAPICustomEventField[] Values()
        {
            // The signature takes no parameters and returns an array, shown by the leading [, of
            // this enum class.
            const string __id = "values.()[Lcom/facebook/appevents/cloudbridge/ConversionsAPICustomEventField;";
            try
            {
                // Passes a null argument list because values() takes no arguments.
                var __rm = _members.StaticMethods.InvokeObjectMethod(__id, null);
                // GetArray builds a managed array with one wrapper per Java element, using the
                // element type passed in, and releases the Java array reference. The cast is
                // needed because GetArray returns a general array.
                return (global::Com.Facebook.Appevents.Cloudbridge.ConversionsAPICustomEventField[]) global::Android.Runtime.JNIEnv.GetArray(__rm.Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef, typeof(global::Com.Facebook.Appevents.Cloudbridge.ConversionsAPICustomEventField));
            }
            finally
            {
            }
        }

        /// <summary>
        /// The single table binding the Java class name to this managed type. Every property and
        /// method above resolves its Java field or method through it. It is the only static field,
        /// so it is set by the type initializer before any static member can use it.
        /// </summary>
        static readonly global::Java.Interop.JniPeerMembers _members = new global::Android.Runtime.XAPeerMembers("com/facebook/appevents/cloudbridge/ConversionsAPICustomEventField", typeof(ConversionsAPICustomEventField));
    }
}
