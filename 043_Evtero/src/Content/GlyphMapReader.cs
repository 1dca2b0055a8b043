/*
 * Builds a bitmap glyph map from a font description and its texture. The resource provider parses
 * the stream into a BitmapFontResource, and its texture name is resolved against the font file's
 * folder. The texture is then loaded through the content manager, and each glyph and sub-glyph is
 * converted into runtime objects that carry the texture's inverse size. A null result at any
 * stage, meaning no resource or no texture, comes back as null, which lets a caller fall back to
 * another format.
 */
using Evtero.Audio;
using Evtero.Glyph;
using Evtero.Graphics;
using Evtero.Media;
using Evtero.Resource.BitmapFont;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Evtero.Content
{
    public class GlyphMapReader : IContentTypeReader<BitmapGlyphMap>
    {
        public object ReadObject(TypeReaderContext context, object instance)
        {
            return ReadType(context, instance);
        }

        public async Task<object> ReadObjectAsync(TypeReaderContext context, object instance)
        {
            return await ReadTypeAsync(context, instance);
        }

        /// <summary>
        /// Returns null when the provider does not recognise the stream as a bitmap font.
        /// </summary>
        public BitmapGlyphMap ReadType(TypeReaderContext context, object instance)
        {
            var mediaProviders = context.Support.MediaProviders;
            var provider = mediaProviders.GetProvider<IResourceProvider>();
            BitmapFontResource resource = provider.GetBitmapFontResource(context.Stream);

            if (null != resource)
            {
                var manager = context.Support.ContentManager;
                var directoryName = Path.GetDirectoryName(context.ResourceInfo.Name);
                // Texture paths in the font are relative to the font file. For example, a resource
                // named "fonts/ui.fnt" with TextureName "ui.png" loads "fonts/ui.png", joined with
                // the platform separator.
                resource.TextureName = Path.Combine(directoryName, resource.TextureName);
                return BuildType(resource, manager);
            }

            return null;
        }

        /// <summary>
        /// Only the texture load is asynchronous; parsing the font description still runs
        /// synchronously on the calling thread.
        /// </summary>
        public Task<BitmapGlyphMap> ReadTypeAsync(TypeReaderContext context, object instance)
        {
            var mediaProviders = context.Support.MediaProviders;
            var provider = mediaProviders.GetProvider<IResourceProvider>();
            BitmapFontResource resource = provider.GetBitmapFontResource(context.Stream);

            if (null != resource)
            {
                var manager = context.Support.ContentManager;
                var directoryName = Path.GetDirectoryName(context.ResourceInfo.Name);
                resource.TextureName = Path.Combine(directoryName, resource.TextureName);
                return BuildTypeAsync(resource, manager);
            }

            return Task.FromResult((BitmapGlyphMap)null);
        }

        /// <summary>
        /// Public so other readers can turn an already parsed resource into a glyph map. The
        /// manager must be able to load the Texture2D named by resource.TextureName.
        /// </summary>
        public static BitmapGlyphMap BuildType(BitmapFontResource resource, IContentManager manager)
        {
            if (null != resource)
            {
                var texture = manager.Load<Texture2D>(resource.TextureName);
                return BuildBitmapGlyphMap(resource, texture);
            }

            return null;
        }

        public static async Task<BitmapGlyphMap> BuildTypeAsync(BitmapFontResource resource, IContentManager manager)
        {
            if (null != resource)
            {
                var texture = await manager.LoadAsync<Texture2D>(resource.TextureName);
                return BuildBitmapGlyphMap(resource, texture);
            }

            return await Task.FromResult((BitmapGlyphMap)null);
        }

        /// <summary>
        /// Returns null if the texture failed to load, so no map is built around a missing texture.
        /// </summary>
        private static BitmapGlyphMap BuildBitmapGlyphMap(BitmapFontResource resource, Texture2D texture)
        {
            if (null != texture)
            {
                GlyphResource[] glyphResources = resource.Glyphs;
                SubGlyphResource[,] subGlyphResources = resource.SubGlyphs;

                // Maps each glyph's character id to its position in the glyphs array. A duplicate
                // id keeps the later index, although both glyphs stay in the array.
                var indexMap = new Dictionary<int, int>(glyphResources.Length);
                var glyphs = new Glyph.Glyph[glyphResources.Length];
                var subGlyphs = new Glyph.SubGlyph[subGlyphResources.GetLength(0), subGlyphResources.GetLength(1)];

                for (int i = 0; i < glyphResources.Length; ++i)
                {
                    GlyphResource glyphResource = glyphResources[i];
                    indexMap[glyphResource.Id] = i;

                    // The glyph's size is its horizontal advance by the font's common line height,
                    // not the source rectangle size. The inverse texture size is passed so the
                    // glyph can work in texture coordinates.
                    glyphs[i] = new Glyph.Glyph(glyphResource.Id, glyphResource.SourceRectangle,
                                                glyphResource.Offset,
                                                new Size(glyphResource.XAdvance, resource.LineHeight),
                                                texture.InverseWidth, texture.InverseHeight);
                }

                // The sub-glyph grid keeps exactly the shape of the resource grid, and each cell
                // is converted individually.
                for(int r = 0; r < subGlyphResources.GetLength(0); ++r)
                {
                    for (int c = 0; c < subGlyphResources.GetLength(1); ++c)
                    {
                        var subGlyphResource = subGlyphResources[r, c];
                        subGlyphs[r, c] = new Glyph.SubGlyph(subGlyphResource.SourceRectangle,
                                                subGlyphResource.Offset,
                                                texture.InverseWidth, texture.InverseHeight);
                    }
                }

                return new BitmapGlyphMap(texture, indexMap, glyphs, subGlyphs, resource.Kernings, resource.BaseLine, resource.LineHeight);
            }

            return null;
        }
    }
}
