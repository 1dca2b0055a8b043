/*
 * Parses a SceneResource from the context stream through the provider registered for
 * ISceneV2ResourceProvider. The instance argument goes unused, and ReadObject only forwards to
 * ReadType.
 */
using Evtero.Media;
using Evtero.Resource.Scene.V2;

namespace Evtero.Content
{
    public class SceneResourceReader : IContentTypeReader<SceneResource>
    {
        public object ReadObject(TypeReaderContext context, object instance)
        {
            return ReadType(context, instance);
        }

        public SceneResource ReadType(TypeReaderContext context, object instance)
        {
            return context.Support.MediaProviders.GetProvider<ISceneV2ResourceProvider>().GetSceneResource(context.Stream);
        }
    }
}
