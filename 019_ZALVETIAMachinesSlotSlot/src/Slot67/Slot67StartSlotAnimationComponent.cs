/*
 * Start-slot animation that plays the anim state and adds a fade node to the scene object.
 * Initialize creates the fade node only when the base has set a scene object, and FreeResources
 * removes and disposes it before the base frees its own resources.
 */
using Evtero.Scene.V3;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.Slot.Slot67
{
    internal class Slot67StartSlotAnimationComponent : ZALVETIA.Machines.Slot.SlotCommon.StartSlotAnimationComponent
	{
		FadeNode _fadeScene;

        public Slot67StartSlotAnimationComponent() : base("anim", true)
		{ }

		public override void Initialize()
		{
			base.Initialize();
			if(_sceneObject == null)
				return;
			
            _fadeScene = new FadeNode(_sceneObject.Game);
            _sceneObject.AddChild(_fadeScene);
		}

		protected override void FreeResources()
		{
			if(_sceneObject != null)
			{
				_sceneObject.RemoveChild(_fadeScene, Evtero.Components.ComponentRemoveMode.Disposable);
				_fadeScene = null;
			}

			base.FreeResources();
		}
	}
}
