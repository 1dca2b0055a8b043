/*
 * Loads a PolylineSheet by passing the context stream to the media providers' IResourceProvider;
 * ReadObject is the untyped entry point and forwards to ReadType.
 */
using Evtero.Polyline;
using Evtero.Media;

namespace Evtero.Content
{
    public class PolylineSheetReader : IContentTypeReader<PolylineSheet>
    {
        public PolylineSheet ReadType(TypeReaderContext context, object instance)
        {
            return context.Support.MediaProviders.GetProvider<IResourceProvider>().GetPolylineSheet(context.Stream);
        }

        public object ReadObject(TypeReaderContext context, object instance)
        {
            return ReadType(context, instance);
        }
    }
}
