/*
 * Maps a requested content type to the reader that decodes it. The constructor creates one
 * instance of each built-in reader and registers, per type, a factory that returns that shared
 * instance, so every lookup for a type yields the same reader object. Lookup is by exact Type: a
 * derived type finds a reader only if it was registered itself. Extra readers can be added but
 * never replace an entry already present.
 */
using System;
using System.Collections.Generic;
using Evtero.Audio;
using Evtero.Glyph;
using Evtero.Graphics;
using Evtero.Sprite;
using Evtero.TtfFont;
using Evtero.Images;
using Evtero.Polyline;

namespace Evtero.Content;

public class ContentTypeReaderManager : IContentTypeReaderManager
{
    /// <summary>
    /// Process-wide default instance. Because it is a public field without readonly, other code can
    /// assign a different manager to it.
    /// </summary>
    public static ContentTypeReaderManager DefaultManager = new ContentTypeReaderManager();

    /// <summary>
    /// The factories return cached readers rather than constructing new ones, so one reader object
    /// serves every load of its type through this manager.
    /// </summary>
    private readonly Dictionary<Type, Func<IContentTypeReader>> _readerFuncs;
    private readonly TextureReader _textureReader;
    private readonly TextureCubeReader _textureCubeReader;
    private readonly SpriteFrameSheetReader _spriteReader;
    private readonly ByteArrayReader _byteArrayReader;
    private readonly AbstractGlyphMapReader _abstractGlyphMapReader;
    private readonly GlyphMapReader _glyphMapReader;
    private readonly SoundReader _soundReader;

    private readonly TtfResourceReader _ttfResourceReader;
    private readonly TtfGlyphMapSourceReader _ttfGlyphMapSourceReader;
    private readonly TtfGlyphMapReader _ttfGlyphMapReader;
    private readonly ImageReader _imageReader;
    private readonly PolylineSheetReader _polylineSheetReader;

    public ContentTypeReaderManager()
    {
        _textureReader = new TextureReader();
        _textureCubeReader = new TextureCubeReader();
        _spriteReader = new SpriteFrameSheetReader();
        _byteArrayReader = new ByteArrayReader();
        _soundReader = new SoundReader();
        _abstractGlyphMapReader = new AbstractGlyphMapReader();
        _glyphMapReader = new GlyphMapReader();

        _ttfResourceReader = new TtfResourceReader();
        _ttfGlyphMapSourceReader = new TtfGlyphMapSourceReader();
        _ttfGlyphMapReader = new TtfGlyphMapReader();

        _imageReader = new ImageReader();
        _polylineSheetReader = new PolylineSheetReader();

        // AbstractGlyphMap and BitmapGlyphMap have separate entries: asking for the base type gets
        // the abstract reader, not the bitmap one.
        _readerFuncs = new Dictionary<Type, Func<IContentTypeReader>>
        {
            {typeof(Texture2D), () =>
            {
                return _textureReader;
            }},
            {typeof(TextureCube), () =>
            {
                return _textureCubeReader;
            }},
            {typeof(SpriteFrameSheet), () =>
            {
                return _spriteReader;
            }},
            {typeof(byte[]), () =>
            {
                return _byteArrayReader;
            }},
            {typeof(AbstractGlyphMap), () =>
            {
                return _abstractGlyphMapReader;
            }},
            {typeof(BitmapGlyphMap), () =>
            {
                return _glyphMapReader;
            }},
            {typeof(SoundResource), () =>
            {
                return _soundReader;
            }},
            {typeof(TtfResource), () =>
            {
                return _ttfResourceReader;
            }},
            {typeof(TtfGlyphMapSource), () =>
            {
                return _ttfGlyphMapSourceReader;
            }},
            {typeof(TtfGlyphMap), () =>
            {
                return _ttfGlyphMapReader;
            }},
            {typeof(Image), () =>
            {
                return _imageReader;
            }},
            {typeof(PolylineSheet), () =>
            {
                return _polylineSheetReader;
            }},
        };
    }

    public virtual IContentTypeReader GetReader(Type t)
    {
        // TryGetValue leaves func null on a miss, so an unregistered type yields null instead of
        // throwing.
        _readerFuncs.TryGetValue(t, out var func);

        return func?.Invoke();
    }

    public IContentTypeReader<T> GetReader<T>()
    {
        // A missing reader still gives null, because casting null succeeds. A registered reader
        // that does not implement IContentTypeReader<T> makes the cast throw InvalidCastException.
        return (IContentTypeReader<T>)GetReader(typeof(T));
    }

    public void AddReader(Type t, IContentTypeReader reader)
    {
        // The first registration wins: if the type is already present, including a built-in type,
        // the new reader is silently ignored.
        if (!_readerFuncs.ContainsKey(t))
            _readerFuncs.Add(t, () =>
            {
                return reader;
            });
    }

    public void AddReader<T>(IContentTypeReader<T> reader)
    {
        // Registers under typeof(T), so the generic and non-generic overloads share one table.
        AddReader(typeof(T), reader);
    }
}
