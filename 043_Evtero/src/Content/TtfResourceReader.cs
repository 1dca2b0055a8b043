/*
 * Parses the content stream into a TtfResource using the ITtfProvider taken from the media
 * providers.
 */
using Evtero.Content;
using Evtero.Media;
using Evtero.Platform;
using Evtero.TtfFont;
using System;
using System.IO;
using System.Threading.Tasks;

namespace Evtero.Content
{
    public class TtfResourceReader : IContentTypeReader<TtfResource>
    {
        public object ReadObject(TypeReaderContext context, object instance) => ReadType(context, instance);

        public async Task<object> ReadObjectAsync(TypeReaderContext context, object instance) => await ReadTypeAsync(context, instance);

        public TtfResource ReadType(TypeReaderContext context, object instance)
        {
            return context.Support.MediaProviders.GetProvider<ITtfProvider>().GetTtfResource(context.Stream);
        }

        public Task<TtfResource> ReadTypeAsync(TypeReaderContext context, object instance)
        {
            // The async form runs the synchronous read on the thread pool, so the stream is read
            // away from the calling thread.
            return Task.Run(() => ReadType(context, instance));
        }
    }
}
