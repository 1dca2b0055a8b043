/*
 * Parses a StateMachineResource from the context stream using the registered
 * ISceneV2ResourceProvider. ReadObject forwards to ReadType, and the instance argument plays no
 * part in the result.
 */
using Evtero.Media;
using Evtero.Resource.Scene.V2;

namespace Evtero.Content
{
    public class StateMachineResourceReader : IContentTypeReader<StateMachineResource>
    {
        public object ReadObject(TypeReaderContext context, object instance)
        {
            return ReadType(context, instance);
        }

        public StateMachineResource ReadType(TypeReaderContext context, object instance)
        {
            return context.Support.MediaProviders.GetProvider<ISceneV2ResourceProvider>().GetStateMachineResource(context.Stream);
        }
    }
}
