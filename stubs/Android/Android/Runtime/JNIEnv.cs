// Stand-in for Android.Runtime.JNIEnv, the raw JNI calls of generated bindings. There is no Java VM:
// a handle is a key in a table of managed values (peers, strings, arrays, classes), so strings and
// arrays handed to "Java" come back unchanged; method calls reach nothing and answer Java's defaults.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Android.Runtime
{
    public static unsafe class JNIEnv
    {
        static readonly Dictionary<IntPtr, object> handles = new Dictionary<IntPtr, object>();
        static readonly Dictionary<string, IntPtr> classes = new Dictionary<string, IntPtr>();
        static long next;

        /// <summary>
        /// Always zero here, where Android gives the current thread's JNIEnv pointer.
        /// </summary>
        public static IntPtr Handle => IntPtr.Zero;

        internal static IntPtr NewHandle(object value)
        {
            var handle = new IntPtr(Interlocked.Increment(ref next));
            lock (handles) handles[handle] = value;
            return handle;
        }

        internal static void SetValue(IntPtr handle, object value)
        {
            if (handle != IntPtr.Zero)
                lock (handles) handles[handle] = value;
        }

        internal static object GetValue(IntPtr handle)
        {
            lock (handles) return handle != IntPtr.Zero && handles.TryGetValue(handle, out var value) ? value : null;
        }

        internal static void Forget(IntPtr handle)
        {
            lock (handles) handles.Remove(handle);
        }

        internal static void Release(IntPtr handle, JniHandleOwnership transfer)
        {
            if (transfer != JniHandleOwnership.DoNotTransfer)
                DeleteLocalRef(handle);
        }

        public static IntPtr FindClass(string className)
        {
            lock (classes) {
                if (!classes.TryGetValue(className, out var handle))
                    classes[className] = handle = NewHandle(className);
                return handle;
            }
        }

        public static IntPtr FindClass(string className, ref IntPtr cachedJniClassHandle)
        {
            if (cachedJniClassHandle == IntPtr.Zero)
                cachedJniClassHandle = FindClass(className);
            return cachedJniClassHandle;
        }

        public static IntPtr NewGlobalRef(IntPtr jobject) => jobject == IntPtr.Zero ? IntPtr.Zero : NewHandle(GetValue(jobject));
        public static void DeleteGlobalRef(IntPtr jobject) => DeleteLocalRef(jobject);
        /// <summary>
        /// A handle equal to its own peer's Handle stays in the table here, so the peer still
        /// resolves; real JNI deletes the reference whatever it points to.
        /// </summary>
        public static void DeleteLocalRef(IntPtr jobject)
        {
            lock (handles) {
                if (handles.TryGetValue(jobject, out var value) && !(value is IJavaObject peer && peer.Handle == jobject))
                    handles.Remove(jobject);
            }
        }

        /// <summary>
        /// The class handle here is keyed by the .NET type's full name, not by the object's Java
        /// class as on Android.
        /// </summary>
        public static IntPtr GetObjectClass(IntPtr jobject) => GetValue(jobject) is object value ? FindClass(value.GetType().FullName) : IntPtr.Zero;
        public static string GetClassNameFromInstance(IntPtr jobject) => GetValue(jobject)?.GetType().FullName;
        /// <summary>
        /// Always false here, unlike Android, which tests the object against the class.
        /// </summary>
        public static bool IsInstanceOf(IntPtr jobject, IntPtr jclass) => false;

        public static IntPtr NewString(string text) => text == null ? IntPtr.Zero : NewHandle(text);
        public static string GetString(IntPtr value, JniHandleOwnership transfer)
        {
            var result = GetValue(value)?.ToString();
            Release(value, transfer);
            return result;
        }

        public static IntPtr ToLocalJniHandle(IJavaObject value) => value == null || value.Handle == IntPtr.Zero ? IntPtr.Zero : NewHandle(value);
        public static IntPtr ToJniHandle(IJavaObject value) => value == null ? IntPtr.Zero : value.Handle;

        public static IntPtr NewArray<T>(T[] array) => array == null ? IntPtr.Zero : NewHandle(array.Clone());
        public static T[] GetArray<T>(IntPtr array_ptr) => GetValue(array_ptr) is Array a ? ConvertArray<T>(a) : null;
        public static Array GetArray(IntPtr array_ptr, JniHandleOwnership transfer, Type element_type)
        {
            var source = GetValue(array_ptr) as Array;
            Release(array_ptr, transfer);
            if (source == null)
                return null;
            var result = Array.CreateInstance(element_type, source.Length);
            Array.Copy(source, result, source.Length);
            return result;
        }
        public static void CopyArray<T>(IntPtr src, T[] dest)
        {
            if (GetValue(src) is Array a)
                Array.Copy(a, dest, Math.Min(a.Length, dest.Length));
        }
        public static void CopyArray<T>(T[] src, IntPtr dest)
        {
            if (GetValue(dest) is Array a)
                Array.Copy(src, a, Math.Min(a.Length, src.Length));
        }
        static T[] ConvertArray<T>(Array a)
        {
            var result = new T[a.Length];
            Array.Copy(a, result, a.Length);
            return result;
        }

        /// <summary>
        /// Member IDs are always zero here, where Android looks the member up and throws when it is
        /// missing.
        /// </summary>
        public static IntPtr GetMethodID(IntPtr kls, string name, string signature) => IntPtr.Zero;
        public static IntPtr GetStaticMethodID(IntPtr kls, string name, string signature) => IntPtr.Zero;
        public static IntPtr GetStaticFieldID(IntPtr kls, string name, string signature) => IntPtr.Zero;
        public static IntPtr GetStaticObjectField(IntPtr kls, IntPtr fieldID) => IntPtr.Zero;

        /// <summary>
        /// Each overload gives a fresh handle to a null value, and no Java constructor runs; the
        /// FinishCreateInstance overloads do nothing either.
        /// </summary>
        public static IntPtr StartCreateInstance(Type type, string jniCtorSignature, params JValue[] parms) => NewHandle(null);
        public static IntPtr StartCreateInstance(Type type, string jniCtorSignature, JValue* parms) => NewHandle(null);
        public static IntPtr StartCreateInstance(string jniClassName, string jniCtorSignature, params JValue[] parms) => NewHandle(null);
        public static IntPtr StartCreateInstance(IntPtr jniClass, IntPtr constructorId, params JValue[] parms) => NewHandle(null);
        public static IntPtr StartCreateInstance(IntPtr jniClass, IntPtr constructorId, JValue* parms) => NewHandle(null);
        public static void FinishCreateInstance(IntPtr instance, string jniCtorSignature, params JValue[] parms) { }
        public static void FinishCreateInstance(IntPtr instance, string jniCtorSignature, JValue* parms) { }
        public static void FinishCreateInstance(IntPtr instance, IntPtr jniClass, IntPtr constructorId, params JValue[] parms) { }
        public static void FinishCreateInstance(IntPtr instance, IntPtr jniClass, IntPtr constructorId, JValue* parms) { }

        public static void CallVoidMethod(IntPtr jobject, IntPtr jmethod) { }
        public static void CallVoidMethod(IntPtr jobject, IntPtr jmethod, JValue* parms) { }
        public static void CallVoidMethod(IntPtr jobject, IntPtr jmethod, params JValue[] parms) { }
        public static void CallNonvirtualVoidMethod(IntPtr jobject, IntPtr jclass, IntPtr jmethod) { }
        public static void CallNonvirtualVoidMethod(IntPtr jobject, IntPtr jclass, IntPtr jmethod, JValue* parms) { }
        public static void CallNonvirtualVoidMethod(IntPtr jobject, IntPtr jclass, IntPtr jmethod, params JValue[] parms) { }
        public static void CallStaticVoidMethod(IntPtr jclass, IntPtr jmethod) { }
        public static void CallStaticVoidMethod(IntPtr jclass, IntPtr jmethod, JValue* parms) { }
        public static void CallStaticVoidMethod(IntPtr jclass, IntPtr jmethod, params JValue[] parms) { }

        public static IntPtr CallObjectMethod(IntPtr jobject, IntPtr jmethod) => IntPtr.Zero;
        public static IntPtr CallObjectMethod(IntPtr jobject, IntPtr jmethod, JValue* parms) => IntPtr.Zero;
        public static IntPtr CallObjectMethod(IntPtr jobject, IntPtr jmethod, params JValue[] parms) => IntPtr.Zero;
        public static IntPtr CallNonvirtualObjectMethod(IntPtr jobject, IntPtr jclass, IntPtr jmethod) => IntPtr.Zero;
        public static IntPtr CallNonvirtualObjectMethod(IntPtr jobject, IntPtr jclass, IntPtr jmethod, JValue* parms) => IntPtr.Zero;
        public static IntPtr CallNonvirtualObjectMethod(IntPtr jobject, IntPtr jclass, IntPtr jmethod, params JValue[] parms) => IntPtr.Zero;
        public static IntPtr CallStaticObjectMethod(IntPtr jclass, IntPtr jmethod) => IntPtr.Zero;
        public static IntPtr CallStaticObjectMethod(IntPtr jclass, IntPtr jmethod, JValue* parms) => IntPtr.Zero;
        public static IntPtr CallStaticObjectMethod(IntPtr jclass, IntPtr jmethod, params JValue[] parms) => IntPtr.Zero;

        public static bool CallBooleanMethod(IntPtr jobject, IntPtr jmethod) => false;
        public static bool CallBooleanMethod(IntPtr jobject, IntPtr jmethod, JValue* parms) => false;
        public static bool CallBooleanMethod(IntPtr jobject, IntPtr jmethod, params JValue[] parms) => false;
        public static bool CallNonvirtualBooleanMethod(IntPtr jobject, IntPtr jclass, IntPtr jmethod) => false;
        public static bool CallNonvirtualBooleanMethod(IntPtr jobject, IntPtr jclass, IntPtr jmethod, JValue* parms) => false;
        public static bool CallNonvirtualBooleanMethod(IntPtr jobject, IntPtr jclass, IntPtr jmethod, params JValue[] parms) => false;
        public static bool CallStaticBooleanMethod(IntPtr jclass, IntPtr jmethod) => false;
        public static bool CallStaticBooleanMethod(IntPtr jclass, IntPtr jmethod, JValue* parms) => false;
        public static bool CallStaticBooleanMethod(IntPtr jclass, IntPtr jmethod, params JValue[] parms) => false;

        public static int CallIntMethod(IntPtr jobject, IntPtr jmethod) => 0;
        public static int CallIntMethod(IntPtr jobject, IntPtr jmethod, JValue* parms) => 0;
        public static int CallIntMethod(IntPtr jobject, IntPtr jmethod, params JValue[] parms) => 0;
        public static int CallNonvirtualIntMethod(IntPtr jobject, IntPtr jclass, IntPtr jmethod) => 0;
        public static int CallNonvirtualIntMethod(IntPtr jobject, IntPtr jclass, IntPtr jmethod, JValue* parms) => 0;
        public static int CallNonvirtualIntMethod(IntPtr jobject, IntPtr jclass, IntPtr jmethod, params JValue[] parms) => 0;
        public static long CallLongMethod(IntPtr jobject, IntPtr jmethod) => 0;
        public static long CallLongMethod(IntPtr jobject, IntPtr jmethod, JValue* parms) => 0;
        public static long CallNonvirtualLongMethod(IntPtr jobject, IntPtr jclass, IntPtr jmethod) => 0;
        public static long CallNonvirtualLongMethod(IntPtr jobject, IntPtr jclass, IntPtr jmethod, JValue* parms) => 0;
    }
}
