/*
 * Reads a POD resource from the content stream and returns its scene as a 3D node tree. ReadObject
 * forwards to ReadType, which parses the stream with PodReader, turns caching off for the resource
 * and hands the scene to SceneBuilder with any flags carried by the resource info.
 */
namespace Evtero.Content
{
    using Evtero.Resource.Pod;
    using Evtero.Scene.Builders.Pod;
    using Evtero.Scene.V3._3D;

    public class Container3DReader : IContentTypeReader<Container3DNode>
    {
        #region Public Methods and Operators

        public object ReadObject(TypeReaderContext context, object instance)
        {
            return this.ReadType(context, instance);
        }

        public Container3DNode ReadType(TypeReaderContext context, object instance)
        {
            var resource = new PodReader(64 * 1024).Read(context.Stream);
            var builder = new SceneBuilder(context.Support.Game, context.Support.ContentManager);
            context.ResourceInfo.DisableCaching();
            var flags = PodBuilderFlags.None;
            var podContext = context.ResourceInfo as PodResourceInfo;
            // Any resource info that is not a PodResourceInfo falls back to None, so no view or
            // render-state wrapper is forced.
            if (podContext != null)
            {
                flags = podContext.Flags;
            }
            return builder.BuildScene(resource.Scene, flags);
        }

        #endregion
    }
}
