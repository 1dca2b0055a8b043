using Evtero.Scene.V3;
using ReelsEngine.V2ToV3Migration;
using Slots.Common.Utils.Machines;
using ZALVETIA.Machines.Shared;

namespace ZALVETIA.Machines.Slot.Slot.Slot214.Moving
{
    /// <summary>
    /// The walking wilds' sounds, in their scene: the characters' walk, the feature's start and their collision (node
    /// names invented, as no file gives them).
    /// </summary>
    internal class Slot214FeatureSoundsController
    {
        private readonly AbstractNode _scene;

        public Slot214FeatureSoundsController(AbstractNode scene)
        {
            _scene = scene;
        }

        public void PlayMoveSound() => Play("move_sound");

        public void PlayFeatureStartSound() => Play("feature_start_sound");

        public void PlayCollisionSound() => Play("collision_sound");

        private void Play(string id)
        {
            _scene.FindById<AbstractNode>(id)?.GetSound()?.PlaySound();
        }
    }
}
