using Evtero.Components;
using Evtero.Scene.V2;
using ReelsEngine;
using Slots.Common.Machines;
using ZALVETIA.Machines.Slot.EnvironmentComponents;

namespace ZALVETIA.Machines.Slot.SlotCommon
{
    /// <summary>
    /// The base of a machine's component that shows a feature's character over the reels (older scene form): what
    /// the character needs (the spin's answer, the game's scene, the resources, the icons' renderer and the reels'
    /// config), the holder it shows and the hooks for its animation's start and end.
    /// </summary>
    public abstract class FeatureAnimComponent : EnvironmentComponent
    {
        protected ResponseWrapper _responseWrapper;

        protected GameComponent _scene;

        protected IResourceFactory _resourceFactory;

        protected SceneObject _iconRendererObject;

        protected IReelsConfig _reelConfig;

        protected SlotFeatureHolder _featureHolder;

        public override void Load(LoadContext context)
        {
            base.Load(context);
            _responseWrapper = context.ResponseWrapper;
            _scene = context.Scene;
            _resourceFactory = context.ResourceFactory;
        }

        public override void ProcessEnvironment()
        {
            _iconRendererObject = MachineEnvironment.IconRenderObject as SceneObject;
            _reelConfig = MachineEnvironment.ReelConfig;
        }

        /// <summary>The character's animation begins (nothing by default).</summary>
        protected virtual void OnAnimStart(GameComponent holder)
        {
        }

        /// <summary>The character's animation is done: the holder is let go.</summary>
        protected virtual void OnAnimDone(GameComponent holder)
        {
            if (_featureHolder != null)
            {
                _featureHolder.OnAnimDone -= OnAnimDone;
                _featureHolder.Dispose();
                _featureHolder = null;
            }
        }

        public override void Unload(LoadContext context)
        {
            _featureHolder?.Dispose();
            _featureHolder = null;
            base.Unload(context);
        }
    }
}
