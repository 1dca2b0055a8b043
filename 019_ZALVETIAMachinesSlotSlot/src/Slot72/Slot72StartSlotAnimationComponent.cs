/*
 * Start animation component, created with the name "anim", that adds a fade overlay to its scene
 * object. Initialize adds a fade object built with 0.6 after the base setup. FreeResources removes
 * and disposes that fade object before the base cleanup runs. Both skip the fade when there is no
 * scene object.
 */
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.SlotCommon;
using Evtero.Components;
using Evtero.Scene.V3;
using ReelsEngine.V2ToV3Migration;
using Slots.Common;
using Slots.Common.API.Model;
using Slots.Common.Utils;
using Evtero.Ext.Scene;

namespace ZALVETIA.Machines.Slot.Slot.Slot72
{
    internal class Slot72StartSlotAnimationComponent : StartSlotAnimationComponent
    {
        private FadeSceneObject _fadeScene;

        public override void Initialize()
        {
            base.Initialize();
            if (_sceneObject == null) return;

            _fadeScene = new FadeSceneObject(_sceneObject.Game, 0.6f);            
            _sceneObject.AddChild(_fadeScene);
        }

        protected override void FreeResources()
        {
            if (_sceneObject != null)
            {
                _sceneObject.RemoveChild(_fadeScene, ComponentRemoveMode.Dispose);
                _fadeScene = null;
            }

            base.FreeResources();
        }

        public Slot72StartSlotAnimationComponent()
            : base("anim", true)
        { }
    }
}
