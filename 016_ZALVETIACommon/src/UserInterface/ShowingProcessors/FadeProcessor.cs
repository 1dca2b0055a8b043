/*
 * Animates a fade widget's Fade through the frame pulse, multiplying each interpolated value by
 * the fixed fade given at construction; for a value of 1 and a fade of 0.8 the node's Fade becomes
 * 0.8. Release disposes the animator.
 */
using Evtero;
using Evtero.Ext.Scene;
using Evtero.Ext.Utils;
using Evtero.Scene.V2;
using Evtero.Scene.V3;
using SceneObject = Evtero.Scene.V2.SceneObject;

namespace ZALVETIA.Common.UserInterface.ShowingProcessors
{
    internal class FadeProcessor : INodeShowingProcessor<FadeWidgetNode>
    {
        private readonly float _fade;
        private readonly Animator _animator;

        public FadeProcessor(IFramePulse framePulse, float fade)
        {
            _fade = fade;
            _animator = new Animator(framePulse);
        }

        public void Process(FadeWidgetNode sceneObject)
        {
            _animator.LinearInterpolation(200, 0.3f, 1, f => { sceneObject.Fade = _fade * f; });
        }

        public void Release()
        {
            _animator.Dispose();
        }
    }
}
