/*
 * Parses an ActionsResource from the context stream through the media provider registered for
 * ISceneV2ResourceProvider. ReadObject just forwards to ReadType, which ignores the instance
 * argument.
 */
using Evtero.Media;
using Evtero.Resource.Scene.V2;

namespace Evtero.Content
{
    public class ActionsResourceReader : IContentTypeReader<ActionsResource>
    {
        public object ReadObject(TypeReaderContext context, object instance)
        {
            return ReadType(context, instance);
        }

        public ActionsResource ReadType(TypeReaderContext context, object instance)
        {
            return context.Support.MediaProviders.GetProvider<ISceneV2ResourceProvider>().GetActionsResource(context.Stream);
        }
    }
}
