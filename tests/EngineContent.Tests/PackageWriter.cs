/*
 * Builds a binary package in memory for tests. Callers add strings, ints, int arrays, typed
 * records and packed files, and each call returns the index that other records use to refer to
 * what was added. ToArray then lays out the string, byte, int and int-array sections from that
 * state and writes every section as an id, a byte size and a count. It can zlib-compress the whole
 * section block, then writes a file header and a section header before it and appends the file
 * data after it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Runtime.InteropServices;
using System.Text;
using Evtero.Resource.Package;

namespace EngineContent.Tests
{
    /// <summary>
    /// Writes a binary package the way BinaryPackage reads it: header, sections (each an id, a
    /// byte size, a count and the records), then the packed files.
    /// </summary>
    internal sealed class PackageWriter
    {
        /// <summary>
        /// Strings are kept in the order added and the list index is the handle; equal strings are
        /// not merged.
        /// </summary>
        private readonly List<string> _strings = new List<string>();
        /// <summary>
        /// Packed file contents back to back. The DataDecription offsets point into this block,
        /// which ToArray appends after the sections.
        /// </summary>
        private readonly MemoryStream _data = new MemoryStream();
        private readonly Dictionary<int, List<byte[]>> _sections = new Dictionary<int, List<byte[]>>();
        private readonly List<int> _ints = new List<int>();
        /// <summary>
        /// Each ArrayData is a count and a start offset into _ints, so an int array is a slice of
        /// the int section.
        /// </summary>
        private readonly List<ArrayData> _arrays = new List<ArrayData>();

        public uint String(string s)
        {
            _strings.Add(s);
            return (uint)(_strings.Count - 1);
        }

        /// <summary>
        /// One value in the int section, by its index there (ints, floats' bits, colours).
        /// </summary>
        public int Int(int value)
        {
            _ints.Add(value);
            return _ints.Count - 1;
        }

        public uint IntArray(params int[] values)
        {
            // Example: with 5 ints already stored, IntArray(2, 1, 0) records Offset 5 and Count 3
            // and returns the new array's index. IntArray() yields an empty slice.
            _arrays.Add(new ArrayData { Count = values.Length, Offset = _ints.Count });
            _ints.AddRange(values);
            return (uint)(_arrays.Count - 1);
        }

        public int Add<T>(int section, T record) where T : struct
        {
            if (!_sections.TryGetValue(section, out var list))
                _sections.Add(section, list = new List<byte[]>());
            list.Add(Bytes(record));
            // The return value is the record's index within its own section, which is how other
            // records refer to it.
            return list.Count - 1;
        }

        public void File(string name, byte[] content, bool compressed = false)
        {
            var stored = content;
            if (compressed)
            {
                var packed = new MemoryStream();
                // leaveOpen keeps packed readable after the zlib stream is disposed, and disposing
                // it flushes the compressed tail.
                using (var zlib = new ZLibStream(packed, CompressionLevel.Optimal, true))
                    zlib.Write(content);
                stored = packed.ToArray();
            }
            Add(compressed ? SectionFetcher.CompressedDataSection : SectionFetcher.DataSection,
                new DataDecription { NameIndex = String(name), Size = (uint)stored.Length, Offset = (uint)_data.Length });
            _data.Write(stored);
        }

        public byte[] ToArray(bool compressSections = false)
        {
            var bytes = new MemoryStream();
            var stringRecords = new List<byte[]>();
            foreach (var s in _strings)
            {
                var utf8 = Encoding.UTF8.GetBytes(s);
                stringRecords.Add(Bytes(new StringData { Length = utf8.Length, Offset = (int)bytes.Length }));
                bytes.Write(utf8);
            }
            // Copies the added sections, then sets the four shared tables, so records added under
            // those ids are replaced.
            var all = new Dictionary<int, List<byte[]>>(_sections)
            {
                [SectionFetcher.StringSection] = stringRecords,
                [SectionFetcher.ByteSection] = Each(bytes.ToArray()),
                [SectionFetcher.IntSection] = _ints.ConvertAll(i => Bytes(i)),
                [SectionFetcher.IntArraySection] = _arrays.ConvertAll(a => Bytes(a)),
            };

            var sections = new MemoryStream();
            var w = new BinaryWriter(sections);
            foreach (var pair in all)
            {
                // Size starts at 4 to count the record-count field written after it, so a section
                // of two 8-byte records has size 20.
                int size = 4;
                foreach (var r in pair.Value)
                    size += r.Length;
                w.Write(pair.Key);
                w.Write((uint)size);
                w.Write(pair.Value.Count);
                foreach (var r in pair.Value)
                    w.Write(r);
            }
            var sectionBytes = sections.ToArray();
            var stored = sectionBytes;
            // When compressed, the header keeps both sizes so a reader knows how much to inflate.
            if (compressSections)
            {
                var packed = new MemoryStream();
                using (var zlib = new ZLibStream(packed, CompressionLevel.Optimal, true))
                    zlib.Write(sectionBytes);
                stored = packed.ToArray();
            }

            var file = new MemoryStream();
            var fw = new BinaryWriter(file);
            fw.Write(Bytes(new FileHeader { FourCC = unchecked((uint)PackageFile.SV3a) }));
            fw.Write(Bytes(new SectionHeader
            {
                SectionsCount = (uint)all.Count,
                SectionsSize = (uint)stored.Length,
                UncompressedSize = (uint)sectionBytes.Length,
                Flags = compressSections ? SectionHeader.ZlibCompressed : 0,
            }));
            fw.Write(stored);
            fw.Write(_data.ToArray());
            return file.ToArray();
        }

        /// <summary>
        /// Every string byte becomes its own one-byte record, so StringData offsets also serve as
        /// record indices.
        /// </summary>
        private static List<byte[]> Each(byte[] bytes) => new List<byte>(bytes).ConvertAll(b => new[] { b });

        private static byte[] Bytes<T>(T value) where T : struct
        {
            // Copies the struct's raw memory, so a record's layout follows the struct's field
            // layout. AsBytes throws for types that hold references.
            return MemoryMarshal.AsBytes(new[] { value }.AsSpan()).ToArray();
        }
    }
}
