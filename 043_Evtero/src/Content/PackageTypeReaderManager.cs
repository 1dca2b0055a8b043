/*
 * Looks up package type readers by the runtime type they produce. The constructor creates one
 * instance of each built-in reader, and the dictionary maps each type to a function returning that
 * shared instance. As a result, every lookup for a type returns the same reader object for the
 * life of the manager. Readers added later are captured the same way. The generic overloads route
 * through the Type-based methods, so overriding GetReader(Type) affects both.
 */
using Evtero.Content;
using Evtero.Glyph;
using Evtero.Graphics;
using Evtero.Particles;
using Evtero.Particles.Emotion;
using Evtero.Polyline;
using Evtero.Sprite;
using Evtero.Textures;
using System;
using System.Collections.Generic;

namespace Evtero.Content
{
    public class PackageTypeReaderManager : IPackageTypeReaderManager
    {
        /// <summary>
        /// Values are factory functions, but every built-in entry and every added one returns a
        /// fixed instance rather than creating a new one.
        /// </summary>
        private readonly Dictionary<Type, Func<IPackageTypeReader>> _readerFuncs;
        private readonly PackageTextureReader _textureReader;
        private readonly PackageSpriteReader _spriteReader;
        private readonly PackageParticlesReader _particlesReader;
        private readonly PackageTexturedMeshReader<ushort, VertexPosition2DTexture> _texturedMeshReader;
        private readonly PackageTypeReader<MeshFrames<ushort, VertexPosition2DTexture>> _meshReader;
        private readonly PackageTypeReader<PolylineSheet> _polylineReader;
        private readonly PackageTypeReader<SkinnedMesh> _skinnedMeshReader;
        private readonly PackageTexturedSkinnedMeshReader _texturedSkinnedMeshReader;
        private readonly PackageBitmapGlyphReader _bitmapGlyphReader;
        private readonly PackageTextureSheetReader _textureSheetReader;

        public PackageTypeReaderManager()
        {
            _textureReader           = new PackageTextureReader();
            _spriteReader            = new PackageSpriteReader();
            _particlesReader         = new PackageParticlesReader();
            _texturedMeshReader      = new PackageTexturedMeshReader<ushort, VertexPosition2DTexture>();
            _meshReader              = new PackageTypeReader<MeshFrames<ushort, VertexPosition2DTexture>>();
            _polylineReader          = new PackageTypeReader<PolylineSheet>();
            _skinnedMeshReader       = new PackageTypeReader<SkinnedMesh>();
            _texturedSkinnedMeshReader = new PackageTexturedSkinnedMeshReader();
            _bitmapGlyphReader       = new PackageBitmapGlyphReader();
            _textureSheetReader      = new PackageTextureSheetReader();

            _readerFuncs = new Dictionary<Type, Func<IPackageTypeReader>>()
            {
                { typeof(Texture2D), () => _textureReader },
                { typeof(SpriteFrameSheet), () => _spriteReader },
                { typeof(EmotionParticle), () => _particlesReader },
                { typeof(TexturedMeshFrames<ushort, VertexPosition2DTexture>), () => _texturedMeshReader },
                { typeof(MeshFrames<ushort, VertexPosition2DTexture>), () => _meshReader },
                { typeof(PolylineSheet), () => _polylineReader },
                { typeof(SkinnedMesh), () => _skinnedMeshReader },
                { typeof(TexturedSkinnedMesh), () => _texturedSkinnedMeshReader },
                { typeof(AbstractGlyphMap), () => _bitmapGlyphReader },
                { typeof(BitmapGlyphMap), () => _bitmapGlyphReader },
                { typeof(TextureSheet), () => _textureSheetReader },
            };
        }

        /// <summary>
        /// Returns null for a type with no registered reader.
        /// </summary>
        public virtual IPackageTypeReader GetReader(Type t)
        {
            _readerFuncs.TryGetValue(t, out Func<IPackageTypeReader> readerFunc);

            if (readerFunc == null)
                return null;

            return readerFunc();
        }

        public IPackageTypeReader<T> GetReader<T>()
        {
            // The cast throws InvalidCastException if the reader registered for T does not
            // implement IPackageTypeReader<T>. An unregistered T gives null.
            return (IPackageTypeReader<T>)GetReader(typeof(T));
        }

        /// <summary>
        /// Registration never replaces an existing entry: if the type is already mapped, including
        /// a built-in type, the new reader is silently ignored.
        /// </summary>
        public void AddReader(Type t, IPackageTypeReader reader)
        {
            if (false == _readerFuncs.ContainsKey(t))
            {
                _readerFuncs.Add(t, () => reader);
            }
        }

        public void AddReader<T>(IPackageTypeReader<T> reader)
        {
            AddReader(typeof(T), reader);
        }

        /// <summary>
        /// A process-wide shared instance. Readers added to it are visible to every user of
        /// DefaultManager.
        /// </summary>
        public static PackageTypeReaderManager DefaultManager = new PackageTypeReaderManager();
    }
}
