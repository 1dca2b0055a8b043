using System.Collections.Generic;
using Evtero.Components;
using ReelsEngine;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.SlotCommon
{
    /// <summary>
    /// A slot's icons from its icons scene under the ids they are named by (the scene's icon N is the reels' icon
    /// N, as the machines' models add their own icons under their ids): each icon's static and animated graphic,
    /// wrapped to be drawn on the reels, with the named animations gathered, and its sound from the sounds scene.
    /// </summary>
    public class RightIconModel : IconModelBase, IIconModel
    {
        protected readonly Dictionary<int, GameComponent> _staticIcons = new Dictionary<int, GameComponent>();
        protected readonly Dictionary<int, GameComponent> _animIcons = new Dictionary<int, GameComponent>();
        protected readonly Dictionary<int, ISoundPlayerWrapper> _sounds = new Dictionary<int, ISoundPlayerWrapper>();

        public RightIconModel(GameComponent iconsScene, GameComponent soundsScene, IIconNameConvention nameConvention,
            params string[] animationNames)
        {
            for (var index = 0; index <= iconsScene.GetChildren().Count; index++)
            {
                var icon = iconsScene.FindById<GameComponent>(nameConvention.GetName(index, false));
                if (icon != null)
                {
                    _staticIcons.Add(index, WrapIcon(icon));
                }
                var animated = iconsScene.FindById<GameComponent>(nameConvention.GetName(index, true));
                if (animated != null)
                {
                    var wrapper = WrapIcon(animated);
                    foreach (var name in animationNames)
                    {
                        CollectActions(wrapper, name, index);
                    }
                    _animIcons.Add(index, wrapper);
                }
                var sound = soundsScene?.FindById<GameComponent>(nameConvention.GetSoundName(index));
                if (sound != null && sound.GetChildren().Count > 0)
                {
                    _sounds.Add(index, SoundPlayerWrapperBuilder.ToSoundWrapper(sound.GetChildren()[0]));
                }
            }
        }

        /// <summary>Gathers each of the named animations on the icon.</summary>
        protected void CollectActions(GameComponent icon, string[] animationNames)
        {
            foreach (var name in animationNames)
            {
                CollectActions(icon, name);
            }
        }

        public virtual int IconCount(int reelIndex)
        {
            return _staticIcons.Count;
        }

        public virtual GameComponent Icon(int iconIndex, bool animated = true, int reelIndex = 0)
        {
            (animated ? _animIcons : _staticIcons).TryGetValue(iconIndex, out var icon);
            return icon;
        }

        public virtual ISoundPlayerWrapper GetIconSound(int iconIndex)
        {
            _sounds.TryGetValue(iconIndex, out var sound);
            return sound;
        }
    }
}
