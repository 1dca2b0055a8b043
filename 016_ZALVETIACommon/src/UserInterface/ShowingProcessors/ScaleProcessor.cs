/*
 * Animates a node's scale uniformly through the frame pulse, passing the node's current X scale to
 * the interpolation. The callback writes each value to both axes, so a value of 1.5 gives (1.5,
 * 1.5) and any different Y scale is replaced. Release disposes the animator.
 */
using Evtero;
using Evtero.Ext.Utils;
using Evtero.Scene.V2;
using Evtero.Scene.V3;
using Evtero.Utils;
using SceneObject = Evtero.Scene.V2.SceneObject;

namespace ZALVETIA.Common.UserInterface.ShowingProcessors
{
    internal class ScaleProcessor : INodeShowingProcessor<AbstractNode>
    {
        private readonly Animator _animator;

        public ScaleProcessor(IFramePulse framePulse)
        {
            _animator = new Animator(framePulse);
        }

        public void Process(AbstractNode sceneObject)
        {
            float value = sceneObject.TransformModel.Scale.X;
            _animator.LinearInterpolation(200, 0.3f, value, f => sceneObject.TransformModel.Scale = new Vector2D(f, f));
        }

        public void Release()
        {
            _animator.Dispose();
        }
    }
}
