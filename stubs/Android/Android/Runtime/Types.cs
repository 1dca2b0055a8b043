// Stand-in for the small types of Android.Runtime that generated bindings name: handle ownership,
// [Register], IJavaObject, JValue, XAPeerMembers, JNINativeWrapper, TypeManager.
using System;
using System.Collections.Generic;
using Java.Interop;

namespace Android.Runtime
{
    public enum JniHandleOwnership
    {
        DoNotTransfer = 0,
        TransferLocalRef = 1,
        TransferGlobalRef = 2,
    }

    public interface IJavaObject : IDisposable
    {
        IntPtr Handle { get; }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Property
        | AttributeTargets.Field | AttributeTargets.Interface | AttributeTargets.Enum | AttributeTargets.Struct, AllowMultiple = false)]
    public sealed class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name) { Name = name; }
        public RegisterAttribute(string name, string signature, string connector) : this(name) { Signature = signature; Connector = connector; }
        public string Name { get; }
        public string Signature { get; set; }
        public string Connector { get; set; }
        public bool DoNotGenerateAcw { get; set; }
    }

    public struct JValue
    {
        readonly long value;
        public JValue(IntPtr value) { this.value = value; }
        public JValue(IJavaObject value) { this.value = value == null ? 0 : value.Handle; }
        public JValue(bool value) { this.value = value ? 1 : 0; }
        public JValue(sbyte value) { this.value = value; }
        public JValue(char value) { this.value = value; }
        public JValue(short value) { this.value = value; }
        public JValue(int value) { this.value = value; }
        public JValue(long value) { this.value = value; }
        public JValue(float value) { this.value = BitConverter.SingleToInt32Bits(value); }
        public JValue(double value) { this.value = BitConverter.DoubleToInt64Bits(value); }
    }

    public class XAPeerMembers : JniPeerMembers
    {
        public XAPeerMembers(string jniPeerTypeName, Type managedPeerType) : base(jniPeerTypeName, managedPeerType) { }
        /// <summary>
        /// isInterface is ignored here; Android's XAPeerMembers passes it on to the base.
        /// </summary>
        public XAPeerMembers(string jniPeerTypeName, Type managedPeerType, bool isInterface) : base(jniPeerTypeName, managedPeerType) { }
    }

    public static class JNINativeWrapper
    {
        /// <summary>
        /// Returns the delegate as it is; Android wraps it so that an exception thrown inside goes
        /// to the runtime's unhandled-exception handling.
        /// </summary>
        public static Delegate CreateDelegate(Delegate dlg) => dlg;
    }

    public static class TypeManager
    {
        static readonly List<(string[] packages, Converter<string, Type>[] lookups)> registered = new List<(string[], Converter<string, Type>[])>();

        /// <summary>
        /// The packages are only recorded here, and no type lookup reads them, unlike Android's
        /// TypeManager.
        /// </summary>
        public static void RegisterPackages(string[] packages, Converter<string, Type>[] lookups)
        {
            lock (registered) registered.Add((packages, lookups));
        }

        public static string LookupTypeMapping(string[] mappings, string javaType)
        {
            foreach (var mapping in mappings) {
                var split = mapping.Split(':');
                if (split.Length == 2 && split[0] == javaType)
                    return split[1];
            }
            return null;
        }
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
    public sealed class RegisterFieldAttribute : Attribute
    {
        public RegisterFieldAttribute(string name) { Name = name; }
        public string Name { get; }
    }
}
