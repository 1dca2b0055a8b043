/*
 * Builds a single scene object out of a SceneResource loaded under the same name. The object's
 * name comes from SceneResourceInfo when one is supplied and otherwise from
 * DefaultSceneObjectName. The builder receives a wrapper rooted at the scene's directory, so names
 * inside the scene are tried relative to the scene file first.
 */
using System.IO;
using Evtero.Resource.Scene.V2;
using Evtero.Scene.V2.Builders.V2;

namespace Evtero.Content
{
    public class SceneObjectReader : IContentTypeReader<Scene.V2.SceneObject>
    {
        /// <summary>
        /// Static and writable, so a change affects every reader that was not given a
        /// SceneResourceInfo.
        /// </summary>
        public static string DefaultSceneObjectName = "root";

        public object ReadObject(TypeReaderContext context, object instance)
        {
            return ReadType(context, instance);
        }

        public Scene.V2.SceneObject ReadType(TypeReaderContext context, object instance)
        {
            Scene.V2.SceneObject result = null;
            var resource = context.Support.ContentManager.Load<SceneResource>(context.ResourceInfo.Name);
            if(resource != null) {
                var sceneObjectName = DefaultSceneObjectName;
                var info = context.ResourceInfo as SceneResourceInfo;
                if(info != null) {
                    sceneObjectName = info.SceneObjectName;
                }

                // For the name "levels/intro.json" this gives "levels". A name with no directory
                // part gives an empty string, so lookups then use the name as it stands.
                var basePath = Path.GetDirectoryName(context.ResourceInfo.Name);
                var iWrapper = new ContentManagerWraper(context.Support.ContentManager, basePath);
                var builder = new SceneBuilder(context.Support.Game, iWrapper);
                result = builder.BuildSceneObject<Scene.V2.SceneObject>(sceneObjectName, resource);

                context.ResourceInfo.DisableCaching();
            }

            return result;
        }
    }
}
