/*
 * Loads a glyph map of whichever kind the stream holds by trying the bitmap-font reader first and
 * falling back to the TrueType reader. Both readers come from the context's type reader manager
 * and share one stream, so the stream is rewound between the two attempts. The sync and async
 * paths follow the same order.
 */
using Evtero.Glyph;
using System.Threading.Tasks;

namespace Evtero.Content
{
    public class AbstractGlyphMapReader : IContentTypeReader<AbstractGlyphMap>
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
        /// Returns the bitmap result when that reader recognises the data; otherwise returns
        /// whatever the TrueType reader gives, which may itself be null.
        /// </summary>
        public AbstractGlyphMap ReadType(TypeReaderContext context, object instance)
        {
            var typeReaderManager = context.Support.TypeReaderManager;
            AbstractGlyphMap result = typeReaderManager.GetReader<BitmapGlyphMap>().ReadType(context, instance);

            if (null == result)
            {
                // The failed bitmap attempt may have consumed the stream, so the TrueType reader
                // has to start from byte 0. This requires a seekable stream.
                context.Stream.Seek(0, System.IO.SeekOrigin.Begin);
                result = typeReaderManager.GetReader<TtfGlyphMap>().ReadType(context, instance);
            }

            return result;
        }

        public async Task<AbstractGlyphMap> ReadTypeAsync(TypeReaderContext context, object instance)
        {
            var typeReaderManager = context.Support.TypeReaderManager;
            AbstractGlyphMap result = await typeReaderManager.GetReader<BitmapGlyphMap>().ReadTypeAsync(context, instance);

            if (null == result)
            {
                context.Stream.Seek(0, System.IO.SeekOrigin.Begin);
                result = await typeReaderManager.GetReader<TtfGlyphMap>().ReadTypeAsync(context, instance);
            }

            return result;
        }
    }
}
