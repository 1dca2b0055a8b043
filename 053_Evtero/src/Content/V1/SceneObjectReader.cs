/*
 * Turns a loaded SceneResource into a SceneObject by running SceneBuilder against a content
 * manager wrapper given the directory of the resource's name. It returns null when the scene
 * resource is null, and it turns off caching for the resource after building.
 */
using Evtero.Scene.V2;
using Evtero.Scene.V1.Builders.V1;

namespace Evtero.Content.V1
{
    public class SceneObjectReader
    {
        public static string DefaultSceneObjectName = "root";

        public SceneObjectReader()
		{
		}
        
        public SceneObject ReadObject(TypeReaderContext context, Evtero.Resource.Scene.V1.SceneResource sceneResource)
        {
            SceneObject result = null;

            if (sceneResource != null)
            {
                string name = DefaultSceneObjectName;

                if(context.ResourceInfo is Evtero.SceneResourceInfo)
                {
                   name = ((Evtero.SceneResourceInfo)context.ResourceInfo).SceneObjectName;
                }

                // The directory part of the resource name, for example "scenes/main.scene" gives
                // "scenes".
                string path = System.IO.Path.GetDirectoryName(context.ResourceInfo.Name);
                var cm = new ContentManagerWraper(context.Support.ContentManager , path);
                var builder = new SceneBuilder();
                result = builder.BuildScene(context.Support.Game, cm, sceneResource);
                
                // Called after each build, so the built object is not kept as a cached result for
                // this resource.
                context.ResourceInfo.DisableCaching();
            }

            return result;
        }
    }
}
