/*
 * Wraps a TtfResource, loaded through the content manager under the same resource name, in a
 * TtfGlyphMapSource together with the platform. This is the step between TtfResourceReader, which
 * parses the font, and TtfGlyphMapReader, which uses the source.
 */
using Evtero.Content;
using Evtero.Glyph;
using Evtero.Media;
using Evtero.TtfFont;
using System;
using System.Threading.Tasks;

namespace Evtero.Content
{
    public class TtfGlyphMapSourceReader : IContentTypeReader<TtfGlyphMapSource>
    {
        public object ReadObject(TypeReaderContext context, object instance) => ReadType(context, instance);

        public async Task<object> ReadObjectAsync(TypeReaderContext context, object instance) => await ReadTypeAsync(context, instance);

        public TtfGlyphMapSource ReadType(TypeReaderContext context, object instance)
        {
            // The type pattern also fails on null, so a missing result or one that is not a
            // TtfResource gives null instead of a source.
            if (!(context.Support.ContentManager.Load<TtfResource>(context.ResourceInfo.Name) is TtfResource resource))
                return null;
            return new TtfGlyphMapSource(resource, context.Support.Platform);
        }

        public async Task<TtfGlyphMapSource> ReadTypeAsync(TypeReaderContext context, object instance)
        {
            if (!(await context.Support.ContentManager.LoadAsync<TtfResource>(context.ResourceInfo.Name) is TtfResource resource))
                return null;
            return new TtfGlyphMapSource(resource, context.Support.Platform);
        }
    }
}
