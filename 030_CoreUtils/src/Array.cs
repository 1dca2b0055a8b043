/*
 * Provides one shared zero-length array per element type for reuse.
 */
using System.Runtime.InteropServices;

namespace Core.Utils {
    [StructLayout(LayoutKind.Auto)] public class Array<T> {
        public static readonly T[] Empty = new T[0];
    }
}
