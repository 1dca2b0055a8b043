// Stand-in for the Java collection wrappers of Android.Runtime: a .NET collection handed to "Java"
// gets a handle in the JNIEnv table, and the handle gives the same collection back.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Android.Runtime
{
    static class CollectionHandles
    {
        /// <summary>
        /// The handle refers to this very collection, so a change made on either side shows on the
        /// other; Android copies a plain .NET collection into a new Java one.
        /// </summary>
        internal static IntPtr ToHandle(object collection) => collection == null ? IntPtr.Zero : JNIEnv.NewHandle(collection);

        internal static T FromHandle<T>(IntPtr handle, JniHandleOwnership transfer) where T : class
        {
            var value = JNIEnv.GetValue(handle) as T;
            JNIEnv.Release(handle, transfer);
            return value;
        }
    }

    public class JavaList : Java.Lang.Object
    {
        public static IList FromJniHandle(IntPtr handle, JniHandleOwnership transfer) => CollectionHandles.FromHandle<IList>(handle, transfer);
        public static IntPtr ToLocalJniHandle(IList items) => CollectionHandles.ToHandle(items);
    }

    public class JavaList<T> : JavaList
    {
        public static new IList<T> FromJniHandle(IntPtr handle, JniHandleOwnership transfer) => CollectionHandles.FromHandle<IList<T>>(handle, transfer);
        public static IntPtr ToLocalJniHandle(IList<T> items) => CollectionHandles.ToHandle(items);
    }

    public class JavaCollection : Java.Lang.Object
    {
        public static ICollection FromJniHandle(IntPtr handle, JniHandleOwnership transfer) => CollectionHandles.FromHandle<ICollection>(handle, transfer);
        public static IntPtr ToLocalJniHandle(ICollection items) => CollectionHandles.ToHandle(items);
    }

    public class JavaCollection<T> : JavaCollection
    {
        public static new ICollection<T> FromJniHandle(IntPtr handle, JniHandleOwnership transfer) => CollectionHandles.FromHandle<ICollection<T>>(handle, transfer);
        public static IntPtr ToLocalJniHandle(ICollection<T> items) => CollectionHandles.ToHandle(items);
    }

    public class JavaSet<T> : Java.Lang.Object
    {
        public static ICollection<T> FromJniHandle(IntPtr handle, JniHandleOwnership transfer) => CollectionHandles.FromHandle<ICollection<T>>(handle, transfer);
        public static IntPtr ToLocalJniHandle(ICollection<T> items) => CollectionHandles.ToHandle(items);
    }

    public class JavaDictionary : Java.Lang.Object
    {
        public static IDictionary FromJniHandle(IntPtr handle, JniHandleOwnership transfer) => CollectionHandles.FromHandle<IDictionary>(handle, transfer);
        public static IntPtr ToLocalJniHandle(IDictionary dictionary) => CollectionHandles.ToHandle(dictionary);
    }

    public class JavaDictionary<K, V> : JavaDictionary
    {
        public static new IDictionary<K, V> FromJniHandle(IntPtr handle, JniHandleOwnership transfer) => CollectionHandles.FromHandle<IDictionary<K, V>>(handle, transfer);
        public static IntPtr ToLocalJniHandle(IDictionary<K, V> dictionary) => CollectionHandles.ToHandle(dictionary);
    }
}
