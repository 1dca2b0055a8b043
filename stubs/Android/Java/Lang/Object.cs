// Stand-in for Java.Lang.Object, the managed peer of a Java object. Each peer gets a handle in
// the JNIEnv table when it is made, so the handle finds it again (GetObject) as on a device.
using System;
using Android.Runtime;
using Java.Interop;

namespace Java.Lang
{
    [Register("java/lang/Object", DoNotGenerateAcw = true)]
    public class Object : IJavaObject, IJavaPeerable
    {
        static readonly JniPeerMembers _members = new XAPeerMembers("java/lang/Object", typeof(Object));
        IntPtr handle;

        public Object()
        {
            SetHandle(JNIEnv.NewHandle(null), JniHandleOwnership.TransferLocalRef);
        }

        public Object(IntPtr handle, JniHandleOwnership transfer)
        {
            SetHandle(handle, transfer);
        }

        public IntPtr Handle => handle;
        /// <summary>The object's Java class.</summary>
        public Class Class => new Class(GetType());
        public JniObjectReference PeerReference => new JniObjectReference(handle);
        public virtual JniPeerMembers JniPeerMembers => _members;
        protected virtual IntPtr ThresholdClass => JniPeerMembers.JniPeerType.PeerReference.Handle;
        protected virtual Type ThresholdType => GetType();

        protected void SetHandle(IntPtr value, JniHandleOwnership transfer)
        {
            handle = value;
            JNIEnv.SetValue(value, this);
        }

        public static T GetObject<T>(IntPtr jnienv, IntPtr handle, JniHandleOwnership transfer) where T : class, IJavaObject
            => GetObject<T>(handle, transfer);

        public static T GetObject<T>(IntPtr handle, JniHandleOwnership transfer) where T : class, IJavaObject
            => GetObject(handle, transfer, typeof(T)) as T;

        public static IJavaObject GetObject(IntPtr handle, JniHandleOwnership transfer, Type type)
        {
            var value = JNIEnv.GetValue(handle);
            JNIEnv.Release(handle, transfer);
            if (value is string text && type.IsAssignableFrom(typeof(String)))
                return new String(text);
            return type.IsInstanceOfType(value) ? (IJavaObject)value : null;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            JNIEnv.Forget(handle);
            handle = IntPtr.Zero;
        }

        public static implicit operator Object(string value) => value == null ? null : new String(value);
        public static implicit operator Object(bool value) => new Boolean(value);
        public static implicit operator Object(int value) => new Integer(value);
        public static implicit operator Object(long value) => new Long(value);
        public static implicit operator Object(double value) => new Double(value);
        public static explicit operator string(Object value) => value?.ToString();
    }

    [Register("java/lang/String", DoNotGenerateAcw = true)]
    public sealed class String : Object
    {
        readonly string value;
        public String(string value) { this.value = value; }
        public override string ToString() => value;
        public override bool Equals(object obj) => obj is String other && other.value == value;
        /// <summary>
        /// This uses .NET's string hash, which can vary between runs and differs from the fixed
        /// formula of Java's String.hashCode.
        /// </summary>
        public override int GetHashCode() => value.GetHashCode();
    }

    [Register("java/lang/Boolean", DoNotGenerateAcw = true)]
    public sealed class Boolean : Object
    {
        public Boolean(bool value) { BooleanValue = value; }
        public bool BooleanValue { get; }
        public override string ToString() => BooleanValue ? "true" : "false";
    }

    [Register("java/lang/Integer", DoNotGenerateAcw = true)]
    public sealed class Integer : Object
    {
        public Integer(int value) { IntValue = value; }
        public int IntValue { get; }
        public override string ToString() => IntValue.ToString();
    }

    [Register("java/lang/Long", DoNotGenerateAcw = true)]
    public sealed class Long : Object
    {
        public Long(long value) { LongValue = value; }
        public long LongValue { get; }
        public override string ToString() => LongValue.ToString();
    }

    [Register("java/lang/Double", DoNotGenerateAcw = true)]
    public sealed class Double : Object
    {
        public Double(double value) { DoubleValue = value; }
        public double DoubleValue { get; }
        /// <summary>
        /// Whole numbers print without a decimal part, so 1.0 prints as "1", unlike Java's
        /// Double.toString, which gives "1.0".
        /// </summary>
        public override string ToString() => DoubleValue.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }
}

namespace Java.Lang
{
    [Register("java/lang/Runnable", DoNotGenerateAcw = true)]
    public interface IRunnable : IJavaObject
    {
        void Run();
    }

    /// <summary>A runnable around a .NET action.</summary>
    [Register("java/lang/Runnable", DoNotGenerateAcw = true)]
    public sealed class Runnable : Object, IRunnable
    {
        readonly System.Action handler;
        public Runnable(System.Action handler) { this.handler = handler; }
        public void Run() => handler();
    }
}

namespace Java.Lang
{
    [Register("java/lang/Enum", DoNotGenerateAcw = true)]
    public abstract class Enum : Object
    {
        protected Enum(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }
}
