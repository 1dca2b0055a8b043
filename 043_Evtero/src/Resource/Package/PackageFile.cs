using System;
using System.Collections.Concurrent;
using System.Runtime.InteropServices;

using Evtero.Tools;

using Buffer = System.Buffer;

namespace Evtero.Resource.Package
{
    public class PackageFile : Disposable
    {
        /// <summary>
        /// Magic value for the archive header, read as a little-endian 32-bit int.
        /// </summary>
        public const int SV3a = unchecked((int)0x61335653);

        public readonly long BaseDataOffset;
        public readonly uint SectionsCount;
        public readonly IntPtr Buffer;
        public readonly int Size;

        /// <summary>
        /// Takes over an unmanaged block of Size bytes: the sections from its start, the package's
        /// data from BaseDataOffset.
        /// </summary>
        public PackageFile(IntPtr buffer, int size, uint sectionsCount, long baseDataOffset)
        {
            Buffer = buffer;
            Size = size;
            SectionsCount = sectionsCount;
            BaseDataOffset = baseDataOffset;
        }

        /// <summary>
        /// Buffer is unmanaged memory, so it is freed even when called from the finalizer.
        /// </summary>
        protected override void Dispose(bool disposing) => Marshal.FreeHGlobal(Buffer);
    }
}
