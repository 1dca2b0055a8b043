/*
 * Builds a TtfGlyphMap by first loading a TtfGlyphMapSource under the same resource name through
 * the content manager, then asking the source for a glyph map inside the loading thread
 * environment. Premultiplied alpha defaults to true and is overridden only by a TtfResourceInfo.
 */
using Evtero.Content;
using Evtero.Glyph;
using Evtero.Threading;
using System;
using System.Threading.Tasks;

namespace Evtero.Content
{
    public class TtfGlyphMapReader : IContentTypeReader<TtfGlyphMap>
    {
        public object ReadObject(TypeReaderContext context, object instance) => ReadType(context, instance);

        public async Task<object> ReadObjectAsync(TypeReaderContext context, object instance) => await ReadTypeAsync(context, instance);

        public TtfGlyphMap ReadType(TypeReaderContext context, object instance)
        {
            bool premultAlpha = true;
            var loadingThreadEnv = context.Support.Platform.LoadingThreadEnvironment;
            if (context.ResourceInfo is TtfResourceInfo r)
            {
                premultAlpha = r.PremultAlpha;
            }

            // The closure assigns this variable, and it is returned afterwards. A null source
            // leaves it null.
            TtfGlyphMap glyphMap = null;
            Evtero.Glyph.TtfGlyphMapSource glyphMapSource = context.Support.ContentManager.Load<TtfGlyphMapSource>(context.ResourceInfo.Name);
            loadingThreadEnv.Marshal(() =>
            {
                glyphMap = glyphMapSource?.GetGlyphMap(premultAlpha);
            });

            // Caching is disabled on every read, whether or not a glyph map was produced.
            context.ResourceInfo.DisableCaching();

            return glyphMap;
        }

        public async Task<TtfGlyphMap> ReadTypeAsync(TypeReaderContext context, object instance)
        {
            bool premultAlpha = true;
            var loadingThreadEnv = context.Support.Platform.LoadingThreadEnvironment;
            if (context.ResourceInfo is TtfResourceInfo r)
            {
                premultAlpha = r.PremultAlpha;
            }

            TtfGlyphMapSource glyphMapSource = await context.Support.ContentManager.LoadAsync<TtfGlyphMapSource>(context.ResourceInfo.Name);
            // The glyph map is built after awaiting a switch to the loading thread environment,
            // the same place where the synchronous path builds it.
            await SwitchContext.To(loadingThreadEnv, false);
            TtfGlyphMap glyphMap = glyphMapSource?.GetGlyphMap(premultAlpha);
            context.ResourceInfo.DisableCaching();

            return glyphMap;
        }
    }
}
