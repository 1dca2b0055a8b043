/*
 * Reads a SceneResource by asking the context's media providers for the registered
 * ISceneV1ResourceProvider and passing it the context stream; ReadObject forwards here and
 * instance is unused.
 */
using Evtero.Resource.Scene.V1;

namespace Evtero.Content.V1
{
	public class SceneResourceReader : IContentTypeReader<SceneResource>
	{
        public object ReadObject(TypeReaderContext context, object instance)
        {
            return ReadType(context, instance);
        }

        public SceneResource ReadType(TypeReaderContext context, object instance)
        {
            return context.Support.MediaProviders.GetProvider<Evtero.Media.ISceneV1ResourceProvider>().GetSceneResource(context.Stream);
        }
    }
}
