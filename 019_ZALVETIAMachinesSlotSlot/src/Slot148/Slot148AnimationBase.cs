/*
 * Loads a video scene into the game scene once and positions it. It unloads the scene either by
 * removing it from the game scene in dispose mode or, when there is no game scene, by disposing it
 * directly.
 */
using ZALVETIA.Machines.Slot.Slot.Slot80;
using ZALVETIA.Machines.Slot.SlotCommon;
using Evtero.Components;
using Evtero.Scene.V2;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.Slot.Slot148
{
    internal class Slot148AnimationBase : WildMonkeysAnimationBase
    {
        protected Slot148AnimationBase(LoadContext context) : base(context)
        {
        }

        protected override void LoadVideoScene(string scenePath)
        {
            // Once a scene is loaded, repeat calls do nothing, even when they pass a different
            // scenePath.
            if (_videoScene != null)
            {
                return;
            }

            _videoScene = _context.ResourceFactory.Load<SceneObject>(scenePath);
            _gameScene.AddChild(_videoScene);

            // Positioned only after it has been added as a child of the game scene.
            CorrectVideoPosition(_videoScene);
        }

        public override void UnLoadVideoScene()
        {
            // With a game scene, the video is removed in dispose mode rather than disposed
            // directly.
            if (_gameScene != null)
            {
                _gameScene.RemoveChild(_videoScene, ComponentRemoveMode.Dispose);
                _videoScene = null;
            }
            else
            {
                _videoScene?.Dispose();
            }

            _videoScene = null;
        }
    }
}
