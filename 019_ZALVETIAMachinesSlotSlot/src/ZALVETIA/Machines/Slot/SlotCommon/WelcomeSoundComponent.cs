using Evtero.Components;
using Evtero.Scene.V2;
using ReelsEngine;
using ReelsEngine.V2ToV3Migration;
using Slots.Common.Utils.Machines;
using ZALVETIA.Machines.Slot.EnvironmentComponents;

namespace ZALVETIA.Machines.Slot.SlotCommon
{
    /// <summary>
    /// The slot's welcome sound: as the slot has started, its sounds scene's welcome sound (the "sound_welcome" node or its
    /// first sound player; the name is invented, after the free spins' welcome sounds a machine names) plays once.
    /// </summary>
    public class WelcomeSoundComponent : EnvironmentComponent
    {
        public const string WelcomeSoundId = "sound_welcome";

        protected ResponseWrapper _responseWrapper;
        private ISoundPlayerWrapper _sound;

        public override void Load(LoadContext context)
        {
            base.Load(context);
            _responseWrapper = context.ResponseWrapper;
            _sound = FindSound(context.SoundsScene?.BfSearch<GameComponent>(WelcomeSoundId));
        }

        public override void OnSlotStarted()
        {
            base.OnSlotStarted();
            _sound?.Play();
        }

        public override void Unload(LoadContext context)
        {
            _sound?.Stop();
            _sound = null;
            base.Unload(context);
        }

        private static ISoundPlayerWrapper FindSound(GameComponent node)
        {
            switch (node)
            {
                case SoundPlayerSceneObject _:
                    return node.ToSoundWrapper();
                case SceneObject sceneObject:
                    var players = sceneObject.FindByType<SoundPlayerSceneObject>();
                    return players.Count > 0 ? players[0].ToSoundWrapper() : null;
                case Evtero.Scene.V3.AbstractNode abstractNode:
                    return abstractNode.GetSound()?.ToSoundWrapper();
                default:
                    return null;
            }
        }
    }
}
