/*
 * Static helpers that load a scene resource and build an initialized scene object from it. The
 * object built is the subtree with the given id, which defaults to "root". LoadScene is simply
 * LoadResource followed by BuildScene.
 */
using System;
using Evtero;
using Evtero.Components;
using Evtero.Content;
using Evtero.Resource.Scene.V2;
using Evtero.Scene.V2;
using Evtero.Scene.V2.Builders.V2;

namespace ZALVETIA.Machines.Minigame.MiniGamePluginV3
{
    [Obsolete]
    public static class SceneHelper {

        private const string RootSceneId = "root";

        public static GameComponent LoadScene(

            IContentManager contentManager,
            Game game,
            string sceneFile,
            string id = RootSceneId)
        {

            var resource = LoadResource (contentManager, sceneFile);

            return BuildScene (contentManager, game, resource, id);
           
        }

        public static SceneResource LoadResource(
            IContentManager contentManager,
            string sceneFile)
        {
            return contentManager.Load<SceneResource> (sceneFile);
        }

        public static GameComponent BuildScene(
            IContentManager contentManager,
            Game game,
            SceneResource resource,
            string id = RootSceneId)
        {
            // A new SceneBuilder is made for each call, and the object is initialized before it is
            // returned.
            var so = (GameComponent)new SceneBuilder(game, contentManager)
                .BuildSceneObject<SceneObject>(id, resource);

            so.Initialize();

            return so;

        }
    }
}
