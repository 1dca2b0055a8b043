/*
 * Base for scene objects drawn by a mesh renderer, which is held read-only from construction
 * onward.
 */
using Evtero.Renderers;

namespace Evtero.Scene.V2
{
    public abstract class AbstractMeshRendererSceneObject : SceneObject
    {
        public readonly AbstractMeshRenderer Renderer;

        protected AbstractMeshRendererSceneObject(Game game, AbstractMeshRenderer renderer)
            : base(game)
        {
            Renderer = renderer;
        }
    }
}
