/*
 * Loads a whole package from a stream into one unmanaged block, records which named record of
 * which section serves each resource type, and builds resources only when they are asked for. The
 * constructor checks the header, inflates the sections if needed, appends the packed files' data
 * after them and copies both into the block. It then locates the sections, decodes every string
 * once and fills the name tables. ReadResource looks up the type, then the name, and passes the
 * record index to a reader for that type. The readers view sections in place through Section and
 * GetIntArray, so those views are valid only until Dispose frees the block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Runtime.InteropServices;
using System.Text;
using Evtero.Graphics;
using Evtero.Images;
using Evtero.Polyline;
using Evtero.Resource.BitmapFont;
using Evtero.Resource.Mesh;
using Evtero.Resource.Particles;
using Evtero.Resource.Scene.V3;
using Evtero.Resource.SkinnedMesh;
using Evtero.Resource.Sprite;
using Evtero.Resource.Texture;
using Evtero.Utils;

namespace Evtero.Resource.Package
{
    /// <summary>
    /// A package in the engine's binary form: a FileHeader ("SV3a"), a SectionHeader, the
    /// sections (zlib-compressed when the header says so) and then the data of the packed files.
    /// Each section is an id, a byte size, an element count and the elements, read in place by
    /// SectionFetcher. Strings are (length, offset) pairs into the byte section, int arrays
    /// (count, offset) pairs into the int section, and the named records refer to both by index.
    /// The whole package is held in one unmanaged block for its lifetime. Scenes: BinaryPackage.Scene.cs; particles: BinaryPackage.Particles.cs; meshes: BinaryPackage.Mesh.cs; polylines and texture sheets: BinaryPackage.Sheets.cs.
    /// </summary>
    public unsafe partial class BinaryPackage : Package
    {
        /// <summary>
        /// Owns the unmanaged block; ReadData finds a packed file at BaseDataOffset plus the offset
        /// in its description.
        /// </summary>
        private readonly PackageFile _file;
        private readonly SectionFetcher _fetcher;
        /// <summary>
        /// Every name or texture index in a record is an index into this array, filled once in the
        /// constructor.
        /// </summary>
        private readonly string[] _strings;
        /// <summary>
        /// Maps each resource type to its names and record indices. Some sections are registered
        /// under two types, so one record can be read either way. Compressed files are stored under
        /// Stream with CompressedOffset added to their index.
        /// </summary>
        private readonly Dictionary<Type, Dictionary<string, int>> _entries = new Dictionary<Type, Dictionary<string, int>>();

        public BinaryPackage(Stream stream)
        {
            // The caller's stream is disposed once it has been read, and also when a check throws.
            using (stream)
            {
                var fileHeader = ReadStruct<FileHeader>(stream);
                if (fileHeader.FourCC != unchecked((uint)PackageFile.SV3a))
                    throw new InvalidDataException("Not a binary package");
                var sectionHeader = ReadStruct<SectionHeader>(stream);

                // SectionsSize is the stored size, which is the compressed size when the flag is
                // set; UncompressedSize only sizes Inflate's output buffer.
                var sections = ReadBytes(stream, (int)sectionHeader.SectionsSize);
                if ((sectionHeader.Flags & SectionHeader.ZlibCompressed) != 0)
                    sections = Inflate(sections, (int)sectionHeader.UncompressedSize);
                // Everything after the sections, up to the end of the stream, is packed-file data.
                var data = new MemoryStream();
                stream.CopyTo(data);

                // The sections come first and the data follows, e.g. 1000 section bytes and 500
                // data bytes give a 1500-byte block with the data starting at buffer + 1000.
                int size = sections.Length + (int)data.Length;
                // Keeps the allocation at least one byte when both parts are empty.
                var buffer = Marshal.AllocHGlobal(Math.Max(size, 1));
                Marshal.Copy(sections, 0, buffer, sections.Length);
                // GetBuffer can be longer than the stream, so only data.Length bytes are copied.
                Marshal.Copy(data.GetBuffer(), 0, buffer + sections.Length, (int)data.Length);
                _file = new PackageFile(buffer, size, sectionHeader.SectionsCount, sections.Length);
            }

            // The order matters: the fetcher needs the block, ReadStrings needs the fetcher, and
            // every AddEntries call needs _strings.
            _fetcher = new SectionFetcher((byte*)_file.Buffer, _file.SectionsCount);
            _strings = ReadStrings();
            AddEntries<Stream, DataDecription>(SectionFetcher.DataSection, d => d.NameIndex);
            // A name found in both data sections resolves to the compressed file, because this
            // call runs later and overwrites the entry.
            AddEntries<Stream, DataDecription>(SectionFetcher.CompressedDataSection, d => d.NameIndex, CompressedOffset);
            AddEntries<SpriteResource, SpriteSheetData>(SectionFetcher.SpriteSheetSection, d => d.NameIndex);
            AddEntries<BitmapFontResource, GlyphMapData>(SectionFetcher.GlyphMapSection, d => d.NameIndex);
            AddEntries<TextureOptionResource, TextureOptionData>(SectionFetcher.TextureOptionSection, d => d.NameIndex);
            AddEntries<SceneV3Resource, SceneData2>(SectionFetcher.SceneV31Section, d => d.NameIndex);
            AddEntries<SceneV2Resource, SceneData2>(SectionFetcher.SceneV31Section, d => d.NameIndex);
            AddEntries<ParticlesResource, ParticlesData>(SectionFetcher.ParticlesSection, d => d.NameIndex);
            AddEntries<MeshFrames<ushort, VertexPosition2DTexture>, MeshData>(SectionFetcher.MeshSection, d => d.NameIndex);
            AddEntries<TexturedMeshResource<ushort, VertexPosition2DTexture>, MeshData>(SectionFetcher.MeshSection, d => d.NameIndex);
            AddEntries<Graphics.SkinnedMesh, SkinnedMeshData>(SectionFetcher.SkinnedMeshSection, d => d.NameIndex);
            AddEntries<TexturedSkinnedMeshResource, SkinnedMeshData>(SectionFetcher.SkinnedMeshSection, d => d.NameIndex);
            AddEntries<PolylineSheet, PolylineData>(SectionFetcher.PolylineSection, d => d.NameIndex);
            // A texture sheet has no name field; its name index is the first int of its own array.
            AddEntries<TextureSheetResource, uint>(SectionFetcher.TextureSheetSection, d => (uint)GetIntArray(d)[0]);
        }

        /// <summary>
        /// Compressed files are told apart from stored ones by their index: past this offset.
        /// </summary>
        private const int CompressedOffset = 1 << 24;

        public override string[] GetEntries(Type type)
        {
            // A type with no registered section gives an empty array rather than null.
            if (!_entries.TryGetValue(type, out var entries))
                return Array.Empty<string>();
            var names = new string[entries.Count];
            entries.Keys.CopyTo(names, 0);
            return names;
        }

        /// <summary>
        /// Null when the package holds no resource of that type and name.
        /// </summary>
        public override object ReadResource(Type type, string name)
        {
            // A null name, an unknown type and an unknown name all give null.
            if (name == null || !_entries.TryGetValue(type, out var entries) || !entries.TryGetValue(name, out var index))
                return null;
            // For example, index 16777218 is compressed record 2, and index 2 is stored record 2.
            if (type == typeof(Stream))
                return index >= CompressedOffset ? ReadData(SectionFetcher.CompressedDataSection, index - CompressedOffset, true) : ReadData(SectionFetcher.DataSection, index, false);
            if (type == typeof(SpriteResource))
                return ReadSprite(index);
            if (type == typeof(BitmapFontResource))
                return ReadBitmapFont(index, name);
            if (type == typeof(TextureOptionResource))
                return ReadTextureOption(index);
            if (type == typeof(SceneV3Resource))
                return ReadSceneV3(index);
            if (type == typeof(SceneV2Resource))
                return ReadSceneV2(index);
            if (type == typeof(ParticlesResource))
                return ReadParticles(index);
            if (type == typeof(MeshFrames<ushort, VertexPosition2DTexture>))
                return ReadMeshFrames(index);
            if (type == typeof(TexturedMeshResource<ushort, VertexPosition2DTexture>))
                return ReadTexturedMesh(index);
            if (type == typeof(Graphics.SkinnedMesh))
                return ReadSkinnedMesh(index);
            if (type == typeof(TexturedSkinnedMeshResource))
                return ReadTexturedSkinnedMesh(index);
            if (type == typeof(PolylineSheet))
                return ReadPolylineSheet(index);
            if (type == typeof(TextureSheetResource))
                return ReadTextureSheet(index);
            return null;
        }

        public string GetString(uint index) => _strings[index];

        /// <summary>
        /// The int array that a record's "...IndicesIndex" field names.
        /// </summary>
        public UnsafeArray<int> GetIntArray(uint index)
        {
            // For example, ArrayData { Count 3, Offset 10 } is ints 10 to 12 of the int section,
            // 40 bytes past its start.
            var arrayData = Section<ArrayData>(SectionFetcher.IntArraySection)[index];
            var ints = _fetcher.Sections[SectionFetcher.IntSection];
            return new UnsafeArray<int>(ints.Pointer + arrayData.Offset * sizeof(int), arrayData.Count);
        }

        public UnsafeArray<T> Section<T>(int section) where T : struct
        {
            // Gives a view of the section, not a copy.
            return new UnsafeArray<T>(_fetcher.Sections[section]);
        }

        private string[] ReadStrings()
        {
            var strings = Section<StringData>(SectionFetcher.StringSection);
            var bytes = _fetcher.Sections[SectionFetcher.ByteSection].Pointer;
            var result = new string[strings.Length];
            for (int i = 0; i < result.Length; i++)
            {
                var s = strings[i];
                // Offset and Length are counted in bytes of the byte section.
                result[i] = Encoding.UTF8.GetString(bytes + s.Offset, s.Length);
            }
            return result;
        }

        /// <summary>
        /// Creates the type's dictionary even when the section is empty. Names are compared
        /// ordinally, so case matters.
        /// </summary>
        private void AddEntries<TResource, TData>(int section, Func<TData, uint> nameIndex, int indexOffset = 0) where TData : struct
        {
            var records = Section<TData>(section);
            if (!_entries.TryGetValue(typeof(TResource), out var entries))
                _entries.Add(typeof(TResource), entries = new Dictionary<string, int>(StringComparer.Ordinal));
            for (int i = 0; i < records.Length; i++)
                entries[_strings[nameIndex(records[i])]] = i + indexOffset;
        }

        /// <summary>
        /// A copy of a packed file, so the stream outlives the package's retention.
        /// </summary>
        private Stream ReadData(int section, int index, bool compressed)
        {
            var description = Section<DataDecription>(section)[index];
            var bytes = new byte[description.Size];
            // The stored bytes are copied out, so the stream does not depend on the block.
            Marshal.Copy(_file.Buffer + (int)(_file.BaseDataOffset + description.Offset), bytes, 0, bytes.Length);
            if (compressed)
                bytes = Inflate(bytes, -1);
            // The stream is not writable.
            return new MemoryStream(bytes, false);
        }

        private SpriteResource ReadSprite(int index)
        {
            var data = Section<SpriteSheetData>(SectionFetcher.SpriteSheetSection)[index];
            // The array holds indices into the shared sprite frame section; the frames are copied
            // by value.
            var frameIndices = GetIntArray(data.FramesIndicesIndex);
            var frames = Section<SpriteFrameResource>(SectionFetcher.SpriteFrameSection);
            var result = new SpriteFrameResource[frameIndices.Length];
            for (int i = 0; i < result.Length; i++)
                result[i] = frames[frameIndices[i]];
            return new SpriteResource(_strings[data.TextureNameIndex], result);
        }

        /// <summary>
        /// The kerning array holds (key, amount) pairs; the sub-glyph layers are those of the
        /// layered glyph map of the same name, each layer a list of sub-glyph indices.
        /// </summary>
        private BitmapFontResource ReadBitmapFont(int index, string name)
        {
            var data = Section<GlyphMapData>(SectionFetcher.GlyphMapSection)[index];
            var glyphIndices = GetIntArray(data.GlyphsIndicesIndex);
            var glyphSection = Section<GlyphResource>(SectionFetcher.GlyphFrameSection);
            var glyphs = new GlyphResource[glyphIndices.Length];
            for (int i = 0; i < glyphs.Length; i++)
                glyphs[i] = glyphSection[glyphIndices[i]];

            var kerningArray = GetIntArray(data.KerningsIndicesIndex);
            var kernings = new Dictionary<uint, int>(kerningArray.Length / 2);
            // A trailing unpaired value is skipped, and a repeated key keeps its last amount. For
            // example, [65, -2, 66] gives { 65: -2 }.
            for (int i = 0; i + 1 < kerningArray.Length; i += 2)
                kernings[(uint)kerningArray[i]] = kerningArray[i + 1];

            // Stays 0 by 0 when no layered glyph map has this font's name.
            var subGlyphs = new SubGlyphResource[0, 0];
            var layered = Section<SubGlyphMapData>(SectionFetcher.LayeredGlyphMapSection);
            for (int i = 0; i < layered.Length; i++)
            {
                if (_strings[layered[i].NameIndex] != name)
                    continue;
                var layers = GetIntArray(layered[i].LayersIndicesIndex);
                var subSection = Section<SubGlyphResource>(SectionFetcher.SubGlyphSection);
                // The first layer sets the column count. Longer layers are cut, and shorter ones
                // leave default cells: layers of 3 and 2 indices give a 2 by 3 grid whose last
                // cell is default.
                int columns = layers.Length > 0 ? GetIntArray((uint)layers[0]).Length : 0;
                subGlyphs = new SubGlyphResource[layers.Length, columns];
                for (int r = 0; r < layers.Length; r++)
                {
                    var layer = GetIntArray((uint)layers[r]);
                    for (int c = 0; c < columns && c < layer.Length; c++)
                        subGlyphs[r, c] = subSection[layer[c]];
                }
                // Only the first layered map with this name is used.
                break;
            }

            return new BitmapFontResource
            {
                TextureName = _strings[data.TextureNameIndex],
                Glyphs = glyphs,
                SubGlyphs = subGlyphs,
                Kernings = kernings,
                LineHeight = data.LineHeight,
                BaseLine = data.BaseLine,
            };
        }

        /// <summary>
        /// The option's data array holds the output width and height.
        /// </summary>
        private TextureOptionResource ReadTextureOption(int index)
        {
            var data = Section<TextureOptionData>(SectionFetcher.TextureOptionSection)[index];
            var flags = (TextureOptionFlags)data.Flags;
            var values = GetIntArray(data.DataIndicesIndex);
            var option = new ImageOption();
            // Each set flag adds one scaling mode to the option, so both can be on together.
            if ((flags & TextureOptionFlags.Scale) != 0)
                option.Scale |= Option.Scale.FitOutSize;
            if ((flags & TextureOptionFlags.Proportional) != 0)
                option.Scale |= Option.Scale.KeepAspectRatio;
            // With fewer than two values, OutSize keeps its default.
            if (values.Length >= 2)
                option.OutSize = new Size(values[0], values[1]);
            return new TextureOptionResource
            {
                ImageOption = option,
                GenerateMips = (flags & TextureOptionFlags.GenerateMips) != 0,
            };
        }

        private static T ReadStruct<T>(Stream stream) where T : unmanaged
        {
            var bytes = ReadBytes(stream, sizeof(T));
            // Reinterprets the bytes as T in the machine's byte order and with T's own field
            // layout.
            fixed (byte* p = bytes)
                return *(T*)p;
        }

        private static byte[] ReadBytes(Stream stream, int count)
        {
            var bytes = new byte[count];
            // Throws EndOfStreamException when the stream ends before count bytes.
            stream.ReadExactly(bytes, 0, count);
            return bytes;
        }

        private static byte[] Inflate(byte[] compressed, int size)
        {
            using (var zlib = new ZLibStream(new MemoryStream(compressed), CompressionMode.Decompress))
            {
                // A positive size presizes the output exactly; otherwise the buffer starts at
                // twice the input and grows as needed.
                var result = new MemoryStream(size > 0 ? size : compressed.Length * 2);
                zlib.CopyTo(result);
                return result.ToArray();
            }
        }

        /// <summary>
        /// The block is freed with the package; a package that is only finalized leaves it to
        /// the file's own finalizer.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The block is released only on an explicit dispose. Views from Section and
            // GetIntArray must not be used after this point.
            if (disposing)
                _file.Dispose();
        }
    }
}
