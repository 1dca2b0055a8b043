/*
 * Picks the reel icon renderer for a scene version: V3 gets the node class, every other version
 * the scene-object class.
 */
using ContentSystem.Scenes;
using Evtero;
using ReelsEngine.ReelsSceneObjects;

namespace ZALVETIA.Machines.Shared.Slot.Common
{
    public static class ReelsIconsFactory
    {
        public static IReelsIconsObject CreateReelIcons(SceneVersion sceneVersion, Game game)
        {
            return sceneVersion == SceneVersion.V3 ? (IReelsIconsObject)new IconsNode(game) : new IconsSceneObject(game);
        }
    }
}
